/*
 * Error collection for validation. Each JalvadorValidationError pairs a non-empty message with the
 * SearchPath where it arose. ValidationErrorList keeps an optional path that acts as a cursor:
 * callers push and pop nodes and set the page, and AddError stores a clone of the current path
 * with each message. The extension methods join messages into one string and gather the errors of
 * a whole node tree, each labelled with its path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalvador.TGDLib;
using Jalvador.HMIComponents.Properties;

namespace Jalvador.HMIComponents
{
    public class JalvadorValidationError
    {
        public JalvadorValidationError(string errorMsg, SearchPath path)
        {
            // An empty or null message throws ArgumentException, while a null path is allowed.
            if (String.IsNullOrEmpty(errorMsg))
            {
                throw new ArgumentException(Localizable.StrErrorMsgCannotBeNullOrEmpty);
            }

            ErrorMsg = errorMsg;
            Path     = path;
        }

        public string ErrorMsg { get; private set; }

        public SearchPath Path { get; private set; }
    }

    /// <summary>
    /// A list of validation errors.
    /// </summary>
    public class ValidationErrorList : List<JalvadorValidationError>
    {
        private SearchPath _path;       

        public ValidationErrorList()
            : this((SearchPath)null) { }

        public ValidationErrorList(SearchPath path)
        {
            _path = path;
        }
        
        public bool HasPath { get { return _path != null; } }

        /// <summary>
        /// Adds the given error to the list, including the path associated with the error.
        /// </summary>
        public void AddError(string errorMsg)
        {
            // Clones the path so that later pushes and pops on the cursor do not change the
            // location already recorded for this error.
            Add(new JalvadorValidationError(errorMsg, _path != null ? _path.Clone() : null));
        }

        /// <summary>
        /// If <paramref name="lst"/> has an <see cref="_path"/> property (and isn't <c>null</c>) then push the parameters onto the back
        /// of the path.
        /// </summary>
        public static void PathPushNode(ValidationErrorList lst, string nodeName, string selector = null, object selected = null)
        {
            // Static and null-tolerant, so callers can pass a list without a path, or no list at
            // all, and the call does nothing.
            if (lst != null && lst._path != null)
            {
                lst._path.Add(nodeName, selector, selected);
            }
        }

        public static SearchPath.Node PathPushNode(ValidationErrorList lst)
        {
            if (lst == null || lst._path == null)
            {
                return null;
            }
            // Adds a node with all parts null and returns it so the caller can fill it in; returns
            // null when there is no path.
            return lst._path.Add(null, null, null);
        }
        
        public static SearchPath.Node PathPopNode(ValidationErrorList lst)
        {
            SearchPath.Node node = null;
            if (lst != null && lst._path != null)
            {
                // Returns the node it removed, or null when the path is absent or empty.
                node = lst._path.LastNode;
                if (node != null)
                {
                    lst._path.RemoveLast();
                }
            }
            return node;
        }

        /// <summary>
        /// Sets the page of the current <see cref="SearchPath"/> as set in <see cref="_path"/> (if present).
        /// </summary>
        /// <param name="pageName">The page name to use</param>
        /// <returns>The previous page name stored in the path, <c>null</c> if not stored or the path isn't present.</returns>
        public static string PathSetPage(ValidationErrorList lst, string pageName)
        {
            string prevPageName = null;
            if (lst != null && lst._path != null)
            {
                // Returns the previous page so a caller can restore it after validating another
                // page.
                prevPageName = lst._path.PageName;
                lst._path.PageName = pageName;
            }
            return prevPageName;
        }
    }

    public static class ValidationErrorExtensions
    {
        public static string ToMultiline(this IEnumerable<JalvadorValidationError> list)
        {
            if (list == null)
            {
                return String.Empty;
            }
            // Messages only; the paths are dropped.
            return list.Select(e => e.ErrorMsg).ToMultiline();
        }

        public static string ToMultiline(this IEnumerable<string> list)
        {
            
            if (list == null)
            {
                return String.Empty;
            }

            // The first pass computes the exact capacity: each string plus one newline, minus the
            // last newline. For "ab" and "c" that is 3 + 2 - 1 = 4, the length of "ab\nc". An
            // empty list gives capacity 0 and returns "".
            int totalLength = 0;
            int count = 0;
            foreach (string s in list)
            {
                totalLength += s.Length + 1;
                ++count;
            }
            if(count > 0)
            {
                // it will be [count] strings and [count-1] newlines!
                --totalLength;
            }

            var builder = new StringBuilder(totalLength);

            int i = 0;
            foreach (string s in list)
            {
                builder.Append(s);
                // A newline is added after every string except the last.
                if(++i < count)
                {
                    builder.Append('\n');
                }
            }
            return builder.ToString();
        }

        public static IEnumerable<JalvadorValidationError> ValidationErrorsWithPath(this IValid root, SearchPath rootPath)
        {
            IEnumerable<JalvadorValidationError> result = null;
            if (root.PrivateValidationErrors != null)
            {
                // The path is cloned once, now, and all of this node's errors share that copy. The
                // Select is deferred, so the messages themselves are read only when the result is
                // enumerated.
                SearchPath pathCopy = rootPath.Clone();

                result = root.PrivateValidationErrors.Select(err => new JalvadorValidationError(err, pathCopy));
            }

            var pathNode = root as IPathNode;
            if (pathNode != null)
            {
                // Each child visited is gathered recursively with the path the walker supplies.
                // The results are chained with Concat, and the walk always continues. If neither
                // the node nor its children have errors, the method returns null rather than an
                // empty sequence.
                pathNode.WalkChildren((child, childPath) =>
                                      {
                                          var valid = child as IValid;

                                          if (valid != null)
                                          {
                                              var newPath = ValidationErrorsWithPath(valid, childPath);
                                              if (result == null)
                                              {
                                                  result = newPath;
                                              }
                                              else if (newPath != null)
                                              {
                                                  result = result.Concat(newPath);
                                              }
                                          }
                                          return TraverseResult.Continue;
                                      }, rootPath);
            }

            return result;
        }
    }
}
