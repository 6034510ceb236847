/*
 * Bundles what a snippet insertion needs: the settings the user chose, the target project and the
 * designer point where the pasted items are placed.
 */
using System.Windows;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Features.InsertSnippet
{
    public class InsertSnippetCommand
    {
        public InsertSnippetSettings Settings { get; set; }
        
        public ProjectViewModel Project { get; set; }
        public Point Position { get; set; }

        public InsertSnippetCommand(InsertSnippetSettings settings, ProjectViewModel project, Point position)
        {
            Settings = settings;
            Project = project;
            Position = position;
        }
    }
}
