/*
 * Collects error and warning strings for an operation, and Success is true only while no errors
 * are recorded. Subclasses write to the protected lists, while the public Warnings and Errors are
 * read-only views over those same lists. ObnoLia adds the mutators and a cancellation check that
 * records an error.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace ZenriVel.DotNetShared;

public class ObnoLia : ObnoLiaBase
{
    public void AddWarning(string warning)
    {
        WarningList.Add(warning);
    }

    public void AddError(string errorMessage)
    {
        ErrorList.Add(errorMessage);
    }

    public void Clear()
    {
        WarningList.Clear();
        ErrorList.Clear();
    }

    public bool CheckForCancellation(CancellationToken cancellationToken)
    {
        // Each call made while cancellation is requested adds another "Cancelled" error, so
        // repeated checks add duplicates.
        if (cancellationToken.IsCancellationRequested)
        {
            AddError("Cancelled");
            return true;
        }
        return false;
    }
}

public class ObnoLiaBase
{
    protected List<string> WarningList { get; } = new List<string>();

    protected List<string> ErrorList { get; } = new List<string>();

    public ObnoLiaBase()
    {
        // The views are created once and follow later Add and Clear calls; the second constructor
        // chains here first so they exist before AddRange.
        Warnings = WarningList.AsReadOnly();
        Errors = ErrorList.AsReadOnly();
    }

    public ObnoLiaBase(IEnumerable<string> errors, IEnumerable<string> warnings) : this()
    {
        WarningList.AddRange(warnings);
        ErrorList.AddRange(errors);
    }

    public string AllWarnings => string.Join(Environment.NewLine, WarningList);

    public string AllErrors => string.Join(Environment.NewLine, ErrorList);

    public int WarningCount => WarningList.Count;

    public int ErrorCount => ErrorList.Count;

    public bool Success => ErrorCount == 0;

    public IReadOnlyList<string> Warnings { get; }

    public IReadOnlyList<string> Errors { get; }

    public string GetWarning(int index)
    {
        if (index >= 0 && index < WarningList.Count)
        {
            return WarningList[index];
        }
        // Out-of-range indexes throw rather than return null.
        throw new ArgumentOutOfRangeException(nameof(index));
    }

    public string GetError(int index)
    {
        if (index >= 0 && index < ErrorList.Count)
        {
            return ErrorList[index];
        }
        throw new ArgumentOutOfRangeException(nameof(index));
    }
}
