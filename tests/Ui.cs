using System;
using System.Data;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Drives controls on a shown form: keys go to a control's window as the window system hands
    /// them on, and a timer closes each message box (the notice box among them) as a user would.
    /// </summary>
    static class Ui
    {
        public static int Boxes;
        static System.Windows.Forms.Timer closer;

        public static DataTable Fruits()
        {
            DataTable t = new DataTable();
            t.Columns.Add("code");
            t.Columns.Add("name");
            string[] names = { "apple", "apricot", "banana", "cherry", "lemon", "melon" };
            for (int i = 0; i < names.Length; i++) t.Rows.Add("C" + (i + 1), names[i]);
            return t;
        }

        static Form form;

        /// <summary>
        /// Lays the controls out on a panel of the one shown form; disposing the panel removes them.
        /// </summary>
        public static Panel Show(params Control[] controls)
        {
            if (form == null)
            {
                closer = new System.Windows.Forms.Timer();
                closer.Interval = 100;
                closer.Tick += delegate
                {
                    Form top = Application.OpenForms[Application.OpenForms.Count - 1];
                    if (top.Modal) { Boxes++; top.Close(); }
                };
                closer.Start();
                form = new Form();
                form.SetBounds(50, 50, 400, 300);
                form.Show();
            }
            Panel panel = new Panel();
            panel.Dock = DockStyle.Fill;
            for (int i = 0; i < controls.Length; i++)
            {
                controls[i].SetBounds(10, 10 + 40 * i, 200, 24);
                panel.Controls.Add(controls[i]);
            }
            form.Controls.Add(panel);
            form.Activate();
            Pump();
            return panel;
        }

        public static void Pump()
        {
            for (int i = 0; i < 5; i++) { Application.DoEvents(); Thread.Sleep(20); }
        }

        public static void Key(Control c, Keys key)
        {
            Send(c, 0x100, (int)key);
        }

        public static void Type(Control c, string text)
        {
            foreach (char ch in text)
            {
                if (!c.Focused) c.Focus();
                Send(c, 0x102, ch);
            }
        }

        static void Send(Control c, int msg, int wparam)
        {
            Message m = Message.Create(c.Handle, msg, (IntPtr)wparam, IntPtr.Zero);
            c.WindowTarget.OnMessage(ref m);
            Pump();
        }
    }
}
