/*
 * When the desktop finishes loading with a project open and a connected controller, collects the
 * variables listed in every task's spy-list files and offers to move them into the four watch
 * windows. The service subscribes to ApplicationEventsSink.DesktopLoaded on construction and
 * unsubscribes in Dispose. After the files are read, the user picks Copy, Copy and Delete or
 * Cancel, then confirms choices in a preview. The SpyListData returned by the preview tells which
 * watch window receives each list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.PlugIns.IEC61131_3.Views;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Services
{
    internal class SpyListToWatchService : IDisposable
    {
        public SpyListToWatchService()
        {
            ServiceManager.GetService<ApplicationEventsSink>().DesktopLoaded += OnMainWindowDesktopLoaded;
        }

        public void Dispose()
        {
            ServiceManager.GetService<ApplicationEventsSink>().DesktopLoaded -= OnMainWindowDesktopLoaded;
        }

        private void OnMainWindowDesktopLoaded(object sender, EventArgs e)
        {
            // Events from any other sender are ignored; errors raised during conversion are
            // handled by the window's RunTryCatchBlock.
            if (sender is IMainWindow mainWindow)
            {
                mainWindow.RunTryCatchBlock((System.Action)delegate
                {
                    ConvertSpyLists(mainWindow);
                });
            }
        }

        private static void ConvertSpyLists(IMainWindow mainWindow)
        {
            // Nothing happens unless a real project is open and the controller reports Connected.
            if (mainWindow.Project is { IsProject: true } && mainWindow.Controller != null && mainWindow.Controller.ConnectionState == ConnectionState.Connected)
            {
                var spyLists = new Dictionary<string, List<string>>();

                // File reading runs through CancelableOperation.ExecuteInThread; the dictionary it
                // fills is read right after this call returns.
                CancelableOperation.ExecuteInThread((SimpleCommunicationsContext oc) =>
                {
                    foreach (ContainerTask conTask in mainWindow.Project.Items.OfType<ContainerTask>())
                    {
                        foreach (IECObjectSpyList spyList in conTask.SpyLists)
                        {
                            // Splitting on '\r' and '\n' separately turns each CRLF into an empty
                            // entry, and blank entries and '@' lines are then dropped. Example:
                            // "@H\r\nA\r\n\r\nfb/x" gives A and fb/x.
                            var lines = File.ReadAllText(spyList.FileName, ServiceManager.GetService<EncodingUTF8NoBom>().Encoding).Split(new[] { '\r', '\n' });
                            List<string> variables = null;
                            foreach (var line in lines)
                            {
                                var variable = line.Trim();
                                if (variable.StartsWith("@") || string.IsNullOrWhiteSpace(variable))
                                {
                                    continue;
                                }

                                // The list is created only on the first variable, so a spy list
                                // with none adds no entry.
                                variables = variables ?? new List<string>();
                                variables.Add(variable);
                            }

                            if (variables != null)
                            {
                                // The key is the task name, a backslash, then the list's display
                                // name with '/' turned into a backslash, so task Main and list a/b
                                // give Main\a\b.
                                spyLists[$"{conTask.DisplayName}\\{spyList.DisplayName.Replace('/', '\\')}"] = variables;
                            }
                        }
                    }
                }, new SimpleCommunicationsContext(), 500);

                if (spyLists.Count > 0)
                {
                    // Both dialogs are owned by MPSingletons.MainWindow rather than the event's
                    // window; the four configuration values returned here go unchanged to the
                    // preview dialog.
                    var option = ConvertSpyListContent.PromptForConvert(MPSingletons.MainWindow, out var configForWatch1,
                        out var configForWatch2, out var configForWatch3, out var configForWatch4);

                    switch (option)
                    {
                        case ConvertSpyListContent.SpyListOption.Cancel:
                            return;
                    }

                    var spyListsData = ConvertSpyListPreviewContent.SelectConvertOptions(MPSingletons.MainWindow, spyLists, configForWatch1,
                            configForWatch2, configForWatch3, configForWatch4);
                    // A null result from the preview ends the conversion without changing
                    // anything.
                    if (spyListsData == null)
                    {
                        return;
                    }

                    // Any other option value passes the Cancel check above but matches neither
                    // case here, so nothing is written.
                    switch (option)
                    {
                        case ConvertSpyListContent.SpyListOption.Copy:
                            CreateWatchVariables(mainWindow, spyListsData);
                            break;
                        // Removes every spy list of every task, not only those shown in the
                        // preview, and does so before any watch variable is added.
                        case ConvertSpyListContent.SpyListOption.CopyAndDelete:
                            {
                                foreach (ContainerTask conTask in mainWindow.Project.Items.OfType<ContainerTask>())
                                {
                                    // ToList iterates a copy, so the loop is not enumerating
                                    // SpyLists itself while each list is removed from the project.
                                    foreach (IECObjectSpyList spyList in conTask.SpyLists.ToList())
                                    {
                                        spyList.RemoveFromProject();
                                    }
                                }
                                CreateWatchVariables(mainWindow, spyListsData);
                                break;
                            }
                    }
                }
            }
        }

        private static IWatchTool WatchToolFromIndex(IMainWindow mainWindow, int watchIndex)
        {
            // Indexes 1 to 3 pick the matching window; every other value, including 0, opens the
            // fourth.
            var watch = mainWindow.OpenToolWindow(watchIndex switch
            {
                1 => "tool_WatchVariablesControl",
                2 => "tool_WatchVariablesControl_2",
                3 => "tool_WatchVariablesControl_3",
                _ => "tool_WatchVariablesControl_4",
            }, create: true);
            // Returns null when no window comes back or its tool is not an IWatchTool;
            // CreateWatchVariables then skips that list.
            if (watch != null && watch.Tool is IWatchTool)
            {
                return watch.Tool as IWatchTool;
            }
            return null;
        }

        private static void CreateWatchVariables(IMainWindow mainWindow, IEnumerable<SpyListData> spyLists)
        {
            foreach (var spyList in spyLists)
            {
                var watchTool = WatchToolFromIndex(mainWindow, spyList.WatchIndex);
                if (watchTool != null)
                {
                    foreach (var variable in spyList.Variables)
                    {
                        // Each name gets the task name and a backslash in front, with '/' replaced
                        // by a backslash, so task Main and fb/x give Main\fb\x; the task name is
                        // also passed as the second argument.
                        watchTool.AddVariable($"{spyList.TaskName}\\{variable.Replace('/', '\\')}", spyList.TaskName);
                    }
                }
            }
        }
    }
}
