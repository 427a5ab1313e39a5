using System;

/// <summary>
/// One rule a constrained value must meet: Test checks a value with the rule's predicate and
/// keeps the result and, when it fails, the rule's error text.
/// </summary>
public class Requirement<T>
{
    private readonly Func<T, bool> _predicate;
    private readonly string _error;

    public bool IsValid { get; private set; } = true;
    public string InvalidityError { get; private set; } = string.Empty;

    public Requirement(Func<T, bool> predicate, string error)
    {
        _predicate = predicate;
        _error = error;
    }

    public virtual void Test(T value)
    {
        IsValid = _predicate(value);
        InvalidityError = IsValid ? string.Empty : _error;
    }
}

/// <summary>
/// A requirement on text; a null text is tested as empty.
/// </summary>
public class StringRequirement : Requirement<string>
{
    public StringRequirement(Func<string, bool> predicate, string error) : base(predicate, error)
    {
    }

    public override void Test(string value)
    {
        base.Test(value ?? string.Empty);
    }
}
