/*
 * Stores app configuration in SQLite by keeping the User object as a JSON text column, while User
 * itself is left unmapped.
 */
using System;
using Newtonsoft.Json;
using SQLite;

namespace SkillReporter.Core.Models.DbEntity
{
	[Table(nameof(AppConfigurationDbEntity))]
	public class AppConfigurationDbEntity : BaseDbEntity
	{
		[Ignore]
		public UserData User { get; set; }

		public string UserJson
		{
			get { return JsonConvert.SerializeObject(User); }
			set
			{
				if (string.IsNullOrWhiteSpace(value))
				{
					return;
				}

				// If the JSON is malformed, the error is swallowed and User keeps its previous
				// value, just as it does for blank input.
				try
				{
					User = JsonConvert.DeserializeObject<UserData>(value);
				}
				catch (Exception)
				{
				}
			}
		}
	}
}
