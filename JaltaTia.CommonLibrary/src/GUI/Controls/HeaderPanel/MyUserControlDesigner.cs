/*
 * Lets the forms designer edit the child panel inside a header panel, not just the outer control.
 */
using System.Windows.Forms.Design;
using System.ComponentModel.Design;

namespace JaltaTia.CommonLibrary.GUI.Controls.HeaderPanel
{
    internal class MyUserControlDesigner : ControlDesigner
    {
        public override void Initialize(System.ComponentModel.IComponent comp)
        {
            base.Initialize(comp);

            // The cast throws if this designer is attached to any component that is not a
            // HeaderPanel.
            HeaderPanel ctrl = (HeaderPanel)comp;
            EnableDesignMode(ctrl.MyChildPanel, "MyChildPanel");
        }
    }

}
