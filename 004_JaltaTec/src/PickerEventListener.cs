/*
 * Parses the string results that a native picker sends by message into names, numbers, emails or
 * file paths, and raises the matching static delegate. Each static event only adds to or removes
 * from a public static delegate field, so handlers can subscribe either way. Fields within a
 * contact are split on '~', values within a field on ';', and contacts from one another on '^'.
 * Awake must run before OnContactSuccess, because the lists it fills are created there.
 */
using System.Collections.Generic;
using UnityEngine;

public class PickerEventListener : MonoBehaviour
{
    /// <summary>
    /// These lists are reused: subscribers to a single contact get these very instances, which are
    /// cleared and refilled on the next contact.
    /// </summary>
    List<string> numbers;
    List<string> emails;

    public class PickerEvent
    {
        public delegate void OnAllContact(List<string> names,Dictionary<string,List<string>> numbers, Dictionary<string, List<string>> emails);
        public delegate void OnCancel();
        public delegate void OnContactSelect(string name, List<string> numbers,List<string> emails);
        public delegate void OnError(string err);
        public delegate void OnImageSelect(string path);
        public delegate void OnVideoSelect(string path);
    }

    /// <summary>
    /// Being public fields, these can be assigned directly, which replaces every handler added
    /// through the events below.
    /// </summary>
    public static PickerEvent.OnError onErrorInvoker;
    public static PickerEvent.OnCancel onCancelInvoker;

    public static PickerEvent.OnImageSelect onImageSelectInvoker;
    public static PickerEvent.OnVideoSelect onVideoSelectInvoker;

    public static PickerEvent.OnContactSelect onContactSelectInvoker;

    public static PickerEvent.OnAllContact onAllContactInvoker;
    void Awake()
    {
        numbers = new List<string>();
        emails = new List<string>();
    }
    public static event PickerEvent.OnError onError
    {
        add
        {
            onErrorInvoker += value;
        }
        remove
        {
            onErrorInvoker -= value;
        }
    }
    public static event PickerEvent.OnCancel onCancel
    {
        add
        {
            onCancelInvoker += value;
        }
        remove
        {
            onCancelInvoker -= value;
        }
    }
    public static event PickerEvent.OnImageSelect  onImageSelect
    {
        add
        {
            onImageSelectInvoker += value;
        }
        remove
        {
            onImageSelectInvoker -= value;
        }
    }
    public static event PickerEvent.OnVideoSelect onVideoSelect
    {
        add
        {
            onVideoSelectInvoker += value;
        }
        remove
        {
            onVideoSelectInvoker -= value;
        }
    }
    public static event PickerEvent.OnContactSelect onContactSelect
    {
        add
        {
            onContactSelectInvoker += value;
        }
        remove
        {
            onContactSelectInvoker -= value;
        }
    }
    public static event PickerEvent.OnAllContact onAllContact
    {
        add
        {
            onAllContactInvoker += value;
        }
        remove
        {
            onAllContactInvoker -= value;
        }
    }

    /// <summary>
    /// Expects "name~numbers~emails", e.g. "Ann~1;2~a@x" gives name "Ann", numbers {"1", "2"} and
    /// emails {"a@x"}. An empty field yields a list holding one empty string, and fewer than three
    /// '~' fields throws IndexOutOfRangeException.
    /// </summary>
    void OnContactSuccess(string contact)
    {
        string[] info = contact.Split('~');
        string name = info[0];
        string[] _numbers = info[1].Split(';');
        string[] _emails = info[2].Split(';');

        numbers.Clear();
        emails.Clear();
        numbers.AddRange(_numbers);
        emails.AddRange(_emails);

        // Parsing and the list update happen even when no one is subscribed.
        if (onContactSelectInvoker == null) return;

        onContactSelectInvoker(name, numbers, emails);
    }

    /// <summary>
    /// Field 0 holds the names split on '^', and fields 1 and 2 hold number and email groups in the
    /// same order. For example, "A^B~1;2^3~a^b" gives numbers {A: [1, 2], B: [3]} and emails {A:
    /// [a], B: [b]}.
    /// </summary>
    void OnAllContactSuccess(string contacts)
    {
        string[] info = contacts.Split('~');
        List<string> names = new List<string>(info[0].Split('^'));

        string[] _numbers = info[1].Split('^');

        // This local dictionary hides the numbers field, so the shared list is left untouched
        // here.
        Dictionary<string, List<string>> numbers = new Dictionary<string, List<string>>();
        for (int i = 0;i<_numbers.Length ; i++)
        {
            List<string> _number = new List<string>(_numbers[i].Split(';'));
            // Names are dictionary keys, so contacts with the same name share one merged
            // list, and more number groups than names throws
            // IndexOutOfRangeException.
            if (numbers.ContainsKey(names[i])) numbers[names[i]].AddRange(_number);
            else numbers.Add(names[i], _number);
        }

        Dictionary<string,List<string>> emails = new Dictionary<string, List<string>>();

        string[] _emails = info[2].Split('^');
        for (int i = 0; i < _emails.Length; i++)
        {
            // Same pairing by index as the numbers, so a duplicate name is merged here as well.
            List<string> _number = new List<string>(_emails[i].Split(';'));
            if (emails.ContainsKey(names[i])) emails[names[i]].AddRange(_number);
            else emails.Add(names[i], _number);
        }

       if (onAllContactInvoker == null) return;

        onAllContactInvoker(names, numbers, emails);
    }

    void OnImageSuccess(string path)
    {
        if (onImageSelectInvoker != null) onImageSelectInvoker(path);
    }

    /// <summary>
    /// The result text is ignored; subscribers are only told that a cancel happened.
    /// </summary>
    void OnCancel(string result)
    {
        if (onCancelInvoker == null) return;

        onCancelInvoker();
    }

    void OnVideoSuccess(string path)
    {
        if (onVideoSelectInvoker == null) return;

        onVideoSelectInvoker(path);
    }

    void OnError(string error)
    {
        if (onErrorInvoker == null) return;

        onErrorInvoker(error);
    }
	

}
