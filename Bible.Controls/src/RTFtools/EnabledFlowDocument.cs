#region

using System.Windows.Documents;

#endregion

namespace Bible.Controls.RTFtools
{
    /// <summary>
    /// A flow document that stays enabled inside a read-only box, so its links can be clicked.
    /// </summary>
    public class EnabledFlowDocument : FlowDocument
    {
        protected override bool IsEnabledCore
        {
            get { return true; }
        }
    }
}
