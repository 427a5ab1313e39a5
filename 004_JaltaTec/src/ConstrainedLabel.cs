/*
 * Wraps a named string value checked against string requirements, and builds an error message
 * headed by the label.
 */
using System.Collections.Generic;
using System.Linq;
using System;

public class ConstrainedLabel : ConstrainedObject<string>
{
    public string Label { get; set; }
    public string Value
    {
        get => argument;
        set => argument = value;
    }

    public override string ToString() => Value;

    public ConstrainedLabel(string label, string value, params StringRequirement[] stringRequirements) : base()
    {
        Label = label;
        Value = value;
        IsValid = true;

        List<StringRequirement> requirements = stringRequirements != null ? stringRequirements.ToList() : new List<StringRequirement>();
        // Converts the string requirements to the base requirement list that the inherited
        // validity test iterates.
        this.requirements = requirements.ConvertAll(stringRequirement => (Requirement<string>)stringRequirement);
        // Retested here because assigning Value above ran the test before these requirements were
        // installed.
        TestValidity();
    }

    protected override void GenerateInvalidityInfo()
    {
        if (IsValid)
        {
            InvalidityError = string.Empty;
            return;
        }
        // Example: label "Name" with one failing requirement reporting "too short" yields
        // "Name:\n\ttoo short" once the trailing newline is trimmed.
        InvalidityError = Label + ":\n";
        foreach (Requirement<string> requirement in requirements)
        {
            if (!string.IsNullOrEmpty(requirement.InvalidityError))
                InvalidityError += "\t" + requirement.InvalidityError + "\n";
        }
        InvalidityError = InvalidityError.TrimEnd(' ', '\n', '\r');
    }
}
