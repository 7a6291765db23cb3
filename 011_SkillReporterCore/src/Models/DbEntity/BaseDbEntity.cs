/*
 * Shared base that gives every SQLite table row an auto-incremented integer primary key.
 */
using SQLite;

namespace SkillReporter.Core.Models.DbEntity
{
	public abstract class BaseDbEntity
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
	}
}
