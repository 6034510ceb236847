/*
 * Exception that carries an application version string and two file format numbers, the supported
 * one and the projects' one, for a handler to report; the constructor only stores them and sets no
 * message.
 */
using System;

namespace EvveTra.Studio.IO
{
    public class NewerStudioVersionRequiredException : Exception
    {
        public string AppVersion { get; set; }
        public uint SupportedFileFormatVersion { get; set; }
        public uint ProjectsFileFormatVersion { get; set; }

        public NewerStudioVersionRequiredException(string appVersion, uint supportedFileFormatVersion, uint projectsFileFormatVersion)
        {
            this.AppVersion = appVersion;
            this.SupportedFileFormatVersion = supportedFileFormatVersion;
            this.ProjectsFileFormatVersion = projectsFileFormatVersion;
        }
    }
}
