/*
 * Serializes one training session to a stream as an eventList XML document through the XmlHelper
 * extensions. The session info element comes first, then every compression, ventilation and
 * inactivity event merged and sorted by start time, then the score element.
 */
using SkillReporter.Core.Models.Training;
using System.IO;
using System.Linq;
using System.Xml;

namespace SkillReporter.Forms.Services.Parsing.ParsingTypes
{
    public class XmlParser
    {
        public void ParserSession(Stream stream, TraningSessionDataModel session)
        {
            var dom = new XmlDocument();
            var eventsNode = dom.CreateElement("eventList");
            eventsNode.SetAttribute("xmlns:xsi", @"http://www.w3.org/2001/XMLSchema-instance");
            eventsNode.SetAttribute("xmlns:xsd", @"http://www.w3.org/2001/XMLSchema");

            // OrderBy is stable, so events with equal StartTime keep the order compression, then
            // ventilation, then inactivity.
            var events = session.CompressionData
                .Concat<BaseEventModel>(session.VentilationData)
                .Concat(session.InactivityData)
                .OrderBy(e => e.StartTime);

            eventsNode.AppendSessionInfo(dom, session);

            foreach (var @event in events)
            {
                eventsNode.AppendEvent(dom, @event);
            }

            eventsNode.AppendSessionScore(dom, session);

            dom.AppendChild(eventsNode);

            using var xmlTextWriter = XmlWriter.Create(stream);

            dom.WriteTo(xmlTextWriter);
            // Flush pushes buffered output into the stream before the writer is disposed at the
            // end of the method.
            xmlTextWriter.Flush();
        }
    }
}
