/*
 * Answers modal dialogs while a test's call is blocked on them, by polling every 50 ms on a
 * Windows Forms timer that ticks inside the dialog's own message loop. Message boxes are
 * recognized by a private msgbox_text field; their text is recorded and they are closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

/// <summary>
/// Answers the modal dialogs that a test's call opens: message boxes are closed and their texts
/// kept, any other dialog is handed to the given action.
/// </summary>
public sealed class Dialogs : IDisposable
{
    public readonly List<string> Texts = new List<string>();
    private readonly Timer timer = new Timer();
    private readonly Action<Form> answer;

    public Dialogs(Action<Form> answer = null)
    {
        this.answer = answer;
        timer.Interval = 50;
        timer.Tick += delegate
        {
            // The snapshot matters because closing a form changes Application.OpenForms while it
            // is being walked.
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray())
            {
                FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (text != null)
                {
                    Texts.Add((string)text.GetValue(f));
                    f.Close();
                }
                else
                    answer(f);
            }
        };
        timer.Start();
    }

    public void Dispose()
    {
        timer.Dispose();
    }
}

/// <summary>
/// Reflection helpers that reach public or non-public instance members by name.
/// </summary>
public static class Private
{
    private const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

    public static object Call(this object o, string method, params object[] args)
    {
        return o.GetType().GetMethod(method, Any).Invoke(o, args);
    }

    public static T Get<T>(this object o, string field)
    {
        return (T)o.GetType().GetField(field, Any).GetValue(o);
    }
}
