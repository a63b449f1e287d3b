/*
 * Wraps one logical command that may appear as several WPF controls at once, and keeps those
 * controls in step. AddControl registers each control and hooks its IsEnabledChanged event, plus
 * any Checked and Unchecked events found through reflection. Those handlers push the new state to
 * every registered control through IsEnabled and IsChecked. IsChecked is read and written by
 * property name through reflection, so it works with any control type that exposes such a
 * property.
 */
using Bible.Module.Common.Plugin.Configuration;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Bible.Module.Common.Plugin.Commands
{
    public class CommandToolItem
    {
        private string _toolTipText;

        /// <summary>
        /// Registered controls, in the order they were added; the first one is the source for
        /// IsEnabled reads.
        /// </summary>
        private Collection<Control> ToolControl { get; set; }

        public bool HasControls { get { return ToolControl.Count > 0; } }

        public ToolButtonDefinition DynamicButtonDescription { get; set; }

        /// <summary>
        /// If set, this text will be displayed in a small tip window when
        /// the use moves the mouse over the tool item.
        /// </summary>
        public string ToolTipText 
        { 
            get{ return _toolTipText; } 
            // Non-empty text gets a trailing full stop, so "Open file" is stored as "Open file.",
            // while text already ending in one is kept as is.
            set	{ _toolTipText = value;
                if (!string.IsNullOrEmpty(_toolTipText) &&
                    !_toolTipText.EndsWith("."))
                {
                    _toolTipText = _toolTipText + ".";
                }
            }
        }

        /// <summary>
        /// If set, this image will be displayed in a small tip window when
        /// the use moves the mouse over the tool item.
        /// </summary>
        public Image HelpTipImage { get; set; }

        public bool IsEnabled
        {
            get
            {
                // The constructor creates the collection, so before AddControl runs it is empty
                // rather than null, and this check throws.
                if (ToolControl == null || ToolControl.Count == 0)
                {
                    throw new ArgumentNullException(Properties.Resources.ControlNotCreatedTextError);
                }
                return ToolControl[0].IsEnabled;
            }
            set
            {
                if (ToolControl == null || ToolControl.Count == 0)
                {
                    throw new ArgumentNullException(Properties.Resources.ControlNotCreatedTextError);
                }

                // Setting a control's IsEnabled fires its IsEnabledChanged handler, which sets
                // this property again; WPF raises that event only on an actual change, so the
                // repeat stops once all controls agree.
                foreach (Control c in ToolControl)
                {
                    c.IsEnabled = value;
                }
            }
        }

        public bool IsChecked
        {
            get
            {
                // Reads from the first control that has an IsChecked property; if none has one,
                // GetPropertyValue returns null and this cast throws.
                return (bool)GetPropertyValue("IsChecked");
            }
            set
            {
                SetPropertyValue("IsChecked", value);
            }
        }

        public CommandToolItem()
        {
            ToolControl = new Collection<Control>();
        }
	
        public void AddControl(Control control)
        {
            ToolControl.Add(control);

            control.IsEnabledChanged += new DependencyPropertyChangedEventHandler(control_IsEnabledChanged);
            Type type = control.GetType();

            // Events are found by name, so any control type with Checked or Unchecked events, such
            // as check boxes and toggle buttons, is tracked without a type check.
            System.Reflection.EventInfo checkBoxChecked = type.GetEvent("Checked");
            if (checkBoxChecked != null)
            {
                System.Reflection.MethodInfo ctlAddHandler = checkBoxChecked.GetAddMethod();
                // Calling the event's add accessor with a RoutedEventHandler subscribes in the
                // same way += would.
                ctlAddHandler.Invoke(control, new object[] { new RoutedEventHandler(control_Checked) });
            }

            System.Reflection.EventInfo checkBoxUnChecked = type.GetEvent("Unchecked");
            if (checkBoxUnChecked != null)
            {
                System.Reflection.MethodInfo ctlAddHandler = checkBoxUnChecked.GetAddMethod();
                ctlAddHandler.Invoke(control, new object[] { new RoutedEventHandler(control_UnChecked) });
            }
        }

        /// <summary>
        /// Takes an untyped sender; an argument that is not a Control makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public bool ContainsControl(object control)
        {
            return ContainsControl((Control) control);
        }

        public bool ContainsControl(Control control)
        {
            return ToolControl.Contains(control);
        }


        /// <summary>
        /// When one control is checked, every registered control is set checked, so all views of
        /// the same command agree.
        /// </summary>
        private void control_Checked(object sender, RoutedEventArgs e)
        {
            IsChecked = true;
        }

        private void control_UnChecked(object sender, RoutedEventArgs e)
        {
            IsChecked = false;
        }

        /// <summary>
        /// Copies one control's new enabled state to all the other registered controls.
        /// </summary>
        void control_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            IsEnabled = (bool)e.NewValue;
        }

        /// <summary>
        /// Returns the value from the first control whose type has a public property with this
        /// name, or null when none has one.
        /// </summary>
        private object GetPropertyValue(string name)
        {
            if (ToolControl != null)
            {
                foreach (Control c in ToolControl)
                {
                    Type type = c.GetType();
                    System.Reflection.PropertyInfo pi = type.GetProperty(name);
                    if (pi != null)
                    {
                        return pi.GetValue(c, null);
                    }
                }
            }
            else
            {
                throw new ArgumentNullException("The control has not been created yet");
            }
            return null;
        }

        /// <summary>
        /// Writes the value to every control that has the property and skips those that lack it,
        /// without raising an error.
        /// </summary>
        private void SetPropertyValue(string name, object value)
        {
            if (ToolControl != null)
            {
                foreach (Control c in ToolControl)
                {
                    Type type = c.GetType();
                    System.Reflection.PropertyInfo pi = type.GetProperty(name);
                    if (pi != null)
                    {
                        pi.SetValue(c, value, null);
                    }
                }
            }
            else
            {
                throw new ArgumentNullException("The control has not been created yet");
            }
        }
    }
}
