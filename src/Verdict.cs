namespace OdinsHearth;

/// <summary>Why a comfort piece nearby is or isn't counting toward comfort.</summary>
internal enum Verdict
{
    /// <summary>This one is in the running and is, for now, the best of its kind.</summary>
    Counted,

    /// <summary>A better usable piece of the same kind wins instead, but this one looked usable.</summary>
    BeatenInGroup,

    /// <summary>Another copy of a kind whose nearby copies only count once.</summary>
    Duplicate,

    /// <summary>A comfort fire that won't count until it's lit.</summary>
    Unlit,
}
