using System;
using System.Collections;
using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
  public interface IWatchVariableAutoComplete
  {
    /// <summary>
    /// Return a list of suggestion strings based on the supplied token.
    /// The length of the token is set. There is no reason to perform auto-complete
    /// if the token is empty (and shorter than 3 characters).
    /// </summary>
    /// <param name="token">On output the provider sets the token string</param>
    /// <returns>List of suggestion strings</returns>
    IEnumerable<string> GetSuggestions(out string token);
    /// <summary>
    /// Asynchronous alternative to GetSuggestion.
    /// </summary>
    /// <returns>A result containing one string parameter to be passed to the EndGetSuggestions</returns>
    IAsyncResult BeginGetSuggestions();
  }
}
