using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace SaDtaKonvertGUI.Tests
{
    /// <summary>
    /// Plays the user at the modal dialogs the program opens: a file dialog gets the next file
    /// name and its Open/Save button; a message box is read and confirmed.
    /// </summary>
    internal sealed class Dialogs : IDisposable
    {
        readonly Queue<string> m_Files;
        readonly Timer m_Timer = new Timer { Interval = 100 };
        public readonly List<string> Messages = new List<string>();

        public Dialogs(params string[] files)
        {
            m_Files = new Queue<string>(files);
            m_Timer.Tick += OnTick;
            m_Timer.Start();
        }

        static IEnumerable<Control> All(Control c)
        {
            foreach (Control x in c.Controls)
            {
                yield return x;
                foreach (Control y in All(x))
                    yield return y;
            }
        }

        static Button ButtonOf(Form f, params string[] texts)
        {
            return All(f).OfType<Button>().FirstOrDefault(b => texts.Contains(b.Text.Replace("&", "")));
        }

        void OnTick(object sender, EventArgs e)
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
            {
                if (!f.Modal || !f.Visible)
                    continue;
                if (f.GetType().FullName == "System.Windows.Forms.CommonDialog+DialogForm")
                {
                    if (m_Files.Count == 0)
                        return;
                    ComboBox name = All(f).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle != ComboBoxStyle.DropDownList);
                    name.Text = m_Files.Dequeue();
                    ButtonOf(f, "Open", "Save").PerformClick();
                }
                else if (f.GetType().Name.Contains("MessageBox"))
                {
                    FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    Messages.Add(text == null ? f.Text : (string)text.GetValue(f));
                    Button ok = ButtonOf(f, "OK", "Yes");
                    if (ok != null)
                        ok.PerformClick();
                    else
                        f.Close();
                }
                return;
            }
        }

        public void Dispose()
        {
            m_Timer.Stop();
            m_Timer.Dispose();
        }
    }
}
