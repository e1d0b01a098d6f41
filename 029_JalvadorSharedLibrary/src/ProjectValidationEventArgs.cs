using System;
using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Passed to project location validators; each validator adds its issues, and an issue added
    /// as an error makes HasError true.
    /// </summary>
    public class ProjectValidationEventArgs : EventArgs
    {
        private readonly List<string> _issues = new List<string>();

        public ProjectValidationEventArgs(IProject project, string projectPath, FolderContent folderContent, bool isInReadMode)
        {
            Project = project;
            ProjectPath = projectPath;
            FolderContent = folderContent;
            IsInReadMode = isInReadMode;
        }

        public IProject Project { get; private set; }
        public string ProjectPath { get; private set; }
        public FolderContent FolderContent { get; private set; }
        public bool IsInReadMode { get; private set; }
        public IEnumerable<string> Issues { get { return _issues; } }
        public bool HasError { get; private set; }

        public void AddIssue(string issue, bool isError)
        {
            _issues.Add(issue);
            if (isError)
                HasError = true;
        }
    }
}
