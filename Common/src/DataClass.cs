using System;

namespace Common
{
	/// <summary>
	/// Serializable data holding a command line and the time it was taken.
	/// </summary>
    [Serializable]
    public class DataClass
    {
        public string CommandLine = "";
        public DateTime TimeStamp = DateTime.Now;

        /// <summary>
        /// The field initializers run first, and this constructor always overwrites both fields.
        /// </summary>
        public DataClass(string commandLine, DateTime timeStamp)
        {
            this.CommandLine = commandLine;
            this.TimeStamp = timeStamp;
        }
    }
}
