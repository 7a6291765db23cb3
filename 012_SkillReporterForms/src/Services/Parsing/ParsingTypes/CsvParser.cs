/*
 * Writes training session models to a stream as CSV using the invariant culture. It emits one
 * header row built from the model type, then one row per model, and ends each row with
 * NextRecordAsync. Errors are passed to the shared async error handler and then rethrown.
 */
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Models.Parsing;
using CsvHelper;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace SkillReporter.Forms.Services.Parsing.ParsingTypes
{
    public class CsvParser
    {
        public async Task ParserSession(Stream stream, IEnumerable<TraningSessionParsingModel> dataModels)
        {
            try
            {
                // Disposing this StreamWriter at the end of the method flushes it and, by default,
                // also closes the caller's stream.
                using var streamWriter = new StreamWriter(stream);

                using var csvWriter = new CsvWriter(streamWriter, CultureInfo.InvariantCulture, false);

                csvWriter.WriteHeader<TraningSessionParsingModel>();
                await csvWriter.NextRecordAsync();

                foreach (var modul in dataModels)
                {
                    csvWriter.WriteRecord(modul);
                    await csvWriter.NextRecordAsync();
                }
            }
            catch (Exception exception)
            {
                AsyncErrorHandler.HandleException(exception);
                // Rethrowing keeps the failure visible to the caller after it has been logged.
                throw;
            }
        }
    }
}
