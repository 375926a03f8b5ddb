/*
 * Holds one file's upload progress and status text.
 */
using System;

namespace ValvoNia
{
	public class UploadingFile
	{
		public int Progress { get; internal set; }
		public string Status { get; internal set; }
	}
}
