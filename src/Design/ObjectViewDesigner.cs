/*
 * Adds a Configure verb to an ObjectView at design time, and the verb opens
 * ObjectViewConfigurationDialog on that component. Initialize stores the cast component for the
 * verb handler, so a component that is not an ObjectView makes the cast throw.
 */
using System;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;

namespace ObjectViews.Design
{
    /// <summary>
    /// Designer for the ObjectView component.
    /// </summary>
    public class ObjectViewDesigner : ComponentDesigner
    {
        private ObjectView objectView;

        public ObjectViewDesigner()
        {
        }

        public override void Initialize(System.ComponentModel.IComponent component)
        {
            objectView = (ObjectView) component;
            Verbs.Add(new DesignerVerb("Configure", new EventHandler(ConfigureVerb)));
            base.Initialize (component);
        }

        private void ConfigureVerb(object sender, EventArgs e)
        {
            using(ObjectViewConfigurationDialog dlg = new ObjectViewConfigurationDialog(objectView))
            {
                // The dialog result is ignored, because its bindings have already written changes
                // to the view.
                dlg.ShowDialog();
            }
        }
    }
}
