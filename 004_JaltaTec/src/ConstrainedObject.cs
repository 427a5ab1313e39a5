/*
 * Holds a value of type T with a list of requirements, recomputing validity and an aggregated
 * error message whenever the value or the list changes. Assigning a different value through
 * argument runs TestValidity, which tests each requirement against the stored value and combines
 * their results with AND. TestValidity then calls GenerateInvalidityInfo, which subclasses may
 * override to format the message. E_OnValueChanged is raised last, so handlers see the updated
 * IsValid.
 */
using System.Collections.Generic;
using System.Linq;
using System;

public class ConstrainedObject<T> : IVerifiable
{
    #region verifiable interface
    public bool IsValid { get; protected set; }
    public string InvalidityError { get; protected set; }
    public string InvalidityWarning { get; protected set; }
    #endregion

    public event Action<T> E_OnValueChanged;
    protected List<Requirement<T>> requirements = new List<Requirement<T>>();
    protected T _argument;

    protected T argument
    {
        get => _argument;
        set
        {
            // A null current value always takes the assignment, even a null one; otherwise only
            // values that Equals reports as different are stored.
            if (_argument == null || !_argument.Equals(value))
            {
                _argument = value;
                TestValidity();
                E_OnValueChanged.InvokeIfNotNull(_argument);
            }
        }
    }

    public ConstrainedObject(params Requirement<T>[] requirements)
    {
        IsValid = true;
        List<Requirement<T>> requirementList = requirements != null ? requirements.ToList() : new List<Requirement<T>>();
        this.requirements = requirementList;
        TestValidity();
    }

    public virtual void AddRequirements(params Requirement<T>[] requirements)
    {
        foreach (Requirement<T> requirement in requirements)
            this.requirements.Add(requirement);
        TestValidity();
    }

    public virtual void ClearRequirements()
    {
        requirements.Clear();
        TestValidity();
    }

    protected virtual void TestValidity()
    {
        // With no requirements the value counts as valid.
        IsValid = true;
        foreach (Requirement<T> requirement in requirements)
        {
            // Each requirement keeps its own IsValid and error after Test, and
            // GenerateInvalidityInfo reads them afterwards.
            requirement.Test(_argument);
            IsValid &= requirement.IsValid;
        }
        GenerateInvalidityInfo();
    }

    protected virtual void GenerateInvalidityInfo()
    {
        if (IsValid)
        {
            InvalidityError = string.Empty;
            return;
        }
        // Each non-empty requirement error becomes a tab-indented line.
        InvalidityError = string.Empty;
        foreach (Requirement<T> requirement in requirements)
        {
            if (!string.IsNullOrEmpty(requirement.InvalidityError))
                InvalidityError += "\t" + requirement.InvalidityError + "\n";
        }
        // Removes the newline left after the last entry.
        InvalidityError = InvalidityError.TrimEnd(' ', '\n', '\r');
    }
}
