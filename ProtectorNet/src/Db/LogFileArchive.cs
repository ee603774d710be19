using ServiceStack.DataAnnotations;

namespace ProtectorNet.Db
{
	public partial class LogFileArchive
	{
		//runtime properties
		[Ignore]
		public string FileName { get; set; }		
	}
}
