/*
 * Defines a stepwise operation that callers drive with Start and Continue while reading progress,
 * status text and completion.
 */
using System;

namespace Quaratia.Generators.FormattedDocument.Generators
{
    public interface IOperation
    {
        /// <summary>
        /// Progress indicator.
        /// </summary>
        double PercentCompleted { get; }
        string StatusMessage { get; }
        bool IsCompleted { get; }

        bool Start();

        void Continue();

        event EventHandler StatusUpdated;
    }
}
