/*
 * Declares a progress callback that takes an id, a double progress and a bool-result callback.
 */
namespace GooglePlayGames
{
    using System;

    internal delegate void ReportProgress(string id, double progress, Action<bool> callback);
}
