using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using zallaFenGUI;

namespace X86toXR.Tests
{
	/// <summary>
	/// Plays the user of the X86toXR window: once the start file is imported it runs the test's
	/// clicks, then closes the window unless an export closed it. File dialogs get the next file
	/// name and Save; message boxes are recorded and answered Yes/OK.
	/// </summary>
	internal sealed class WindowDriver : IDisposable
	{
		readonly Timer m_Timer = new Timer { Interval = 100 };
		readonly Queue<string> m_Files;
		readonly Action<X86toXR_MainForm> m_User;
		bool m_Started;
		public readonly List<string> MessageBoxes = new List<string>();

		public WindowDriver(Action<X86toXR_MainForm> user, params string[] files)
		{
			m_User = user;
			m_Files = new Queue<string>(files);
			m_Timer.Tick += OnTick;
			m_Timer.Start();
		}

		public static Button Button(Form f, string name)
		{
			return (Button)f.Controls.Find(name, true).Single();
		}

		/// <summary>The object the HTML pages reach as window.external.</summary>
		public static X86toXR_MainForm_Data Data(Form f)
		{
			return (X86toXR_MainForm_Data)((WebBrowser)f.Controls.Find("html01", true).Single()).ObjectForScripting;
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

		void OnTick(object sender, EventArgs e)
		{
			foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
			{
				X86toXR_MainForm main = f as X86toXR_MainForm;
				if (main != null)
				{
					// ImportGaebFile shows the file name as the title: the start import has run.
					if (!m_Started && main.Visible && main.Text == main.FileNameToKonvert)
					{
						m_Started = true;
						main.BeginInvoke(new Action(() =>
						{
							m_User(main);
							if (main.Visible && main.DialogResult != DialogResult.OK)
								main.Close();
						}));
					}
				}
				else if (f.Modal && f.Visible && f.GetType().Name.Contains("MessageBox"))
				{
					FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
					MessageBoxes.Add(text == null ? f.Text : (string)text.GetValue(f));
					Click(f, "Yes", "OK");
				}
				else if (f.Modal && f.Visible && m_Files.Count > 0)
				{
					All(f).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle != ComboBoxStyle.DropDownList).Text = m_Files.Dequeue();
					Click(f, "Save");
				}
			}
		}

		// Clicked from the message loop, not inside the tick: the click may open the next dialog.
		static void Click(Form f, params string[] texts)
		{
			Button button = All(f).OfType<Button>().First(b => texts.Contains(b.Text.Replace("&", "")));
			f.BeginInvoke(new Action(button.PerformClick));
		}

		public void Dispose()
		{
			m_Timer.Stop();
			m_Timer.Dispose();
		}
	}
}
