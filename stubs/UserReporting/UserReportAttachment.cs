// Stand-in for Unity Cloud user reporting's UserReportAttachment (Unity.Cloud.UserReporting): a named file attached to a report.
using System;

namespace Unity.Cloud.UserReporting
{
	public struct UserReportAttachment
	{
		public UserReportAttachment(string name, string fileName, string contentType, byte[] data)
		{
			Name = name;
			FileName = fileName;
			ContentType = contentType;
			DataBase64 = Convert.ToBase64String(data ?? new byte[0]);
		}

		internal string Name { get; set; }
		internal string FileName { get; set; }
		internal string ContentType { get; set; }
		internal string DataBase64 { get; set; }
	}
}
