/*
 * Builds the example configuration around one Device, optionally runs hardware detection, and
 * gives the tests static helpers for finding children of a type, reading channel numbers, calling
 * extension handlers by name through reflection, and driving modal dialogs. Run hooks
 * Application.Idle for the length of one job, so each form the job shows is found through
 * Application.OpenForms and either read and closed as a message box or handed to the test's
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Example;
using IPETRONIK.IPEmotion.Acquisition.MalApi;
using MAIv2MAL.Configuration;
using Stubs;

namespace Tests
{
    /// <summary>The example's configuration, with the host's steps and the user's answers to dialogs.</summary>
    class Host
    {
        /// <summary>
        /// Tests change this object's state, such as Initialized or RefusedCommands, to steer what
        /// the extension does.
        /// </summary>
        public readonly Device Device = new Device();
        public readonly MalNode Configuration;

        public Host(bool detect = true)
        {
            this.Configuration = Program.CreateConfiguration(this.Device);
            if (detect)
            {
                this.Extension.PreDetectHardware();
                this.Extension.PostDetectHardware();
            }
        }

        public IMalConfigurationExtensionV2 Extension
        {
            get { return (IMalConfigurationExtensionV2)this.Configuration.Extension; }
        }

        public IMalNode Dev(int index)
        {
            // Indexes the configuration's direct children; an index past the end throws.
            return this.Configuration.ChildMalNodeList[index];
        }

        public void Init()
        {
            // Keeps the host's order: the extension's pre step, device initialization, then the
            // post step.
            this.Extension.PreInitHardware();
            Program.InitHardware(this.Configuration, this.Device);
            this.Extension.PostInitHardware();
        }

        public static T Ext<T>(IMalNode node)
        {
            return (T)node.Extension;
        }

        public static List<IMalNode> Of(IMalNode node, string type)
        {
            // Only direct children: J17 expects counters moved into the controller to drop out of
            // the device's list.
            return node.GetChildListOfType(type, false);
        }

        public static uint[] Numbers(IMalNode node, string type, bool withDescendants = false)
        {
            // A packet without the parameter reads as 0, since Convert.ToUInt32 turns null into 0.
            return node.GetChildListOfType(type, withDescendants).Select(n => Convert.ToUInt32(n.GetParameter("HardwareChannelNumber"))).ToArray();
        }

        public static string Res(string name)
        {
            return MAI2MALHelper.GetResString(name);
        }

        /// <summary>Calls a validator or change handler by name, as the host does when a parameter is edited.</summary>
        public static string Edit(IMalNode node, string method, string parameter, object value)
        {
            MalParameterData data = new MalParameterData { Name = parameter, Value = value };
            // GetMethod finds only public methods; for void handlers Invoke yields null, so the
            // result is null rather than empty text.
            return (string)node.Extension.GetType().GetMethod(method).Invoke(node.Extension, new object[] { data });
        }

        public static T Get<T>(Form form, string name) where T : Control
        {
            // Searches only the form's own controls by name, so a control nested in a container is
            // not found.
            return (T)form.Controls[name];
        }

        /// <summary>
        /// Runs a job as the user does: each message box it shows is read and closed, and each other
        /// dialog is handed to answer once (closed when there is none). Returns the messages' texts.
        /// </summary>
        public static List<string> Run(Action job, Action<Form> answer = null)
        {
            List<string> messages = new List<string>();
            // Each form is handled once, so a form still visible after its answer is not handed
            // over again.
            HashSet<Form> answered = new HashSet<Form>();
            // A modal dialog runs its own message loop, which raises Application.Idle, so this
            // handler can act while job is blocked inside ShowDialog.
            EventHandler handler = (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && !answered.Contains(f));
                if (form == null)
                {
                    return;
                }
                answered.Add(form);
                try
                {
                    // Message boxes are told apart by type name, and their text is read from a
                    // private field.
                    if (form.GetType().Name == "MessageBoxForm")
                    {
                        messages.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                        form.Close();
                    }
                    else if (answer != null)
                    {
                        answer(form);
                    }
                    else
                    {
                        form.Close();
                    }
                }
                catch (Exception ex)
                {
                    // A failing answer is recorded among the messages and its form closed, so the
                    // job can return and the test sees the exception text.
                    messages.Add(ex.ToString());
                    form.Close();
                }
            };
            Application.Idle += handler;
            try
            {
                job();
            }
            finally
            {
                // Unhooked even when job throws, so later runs are not answered by this handler.
                Application.Idle -= handler;
            }
            return messages;
        }

        public static void Click(Form form, string button)
        {
            Get<Button>(form, button).PerformClick();
        }
    }
}
