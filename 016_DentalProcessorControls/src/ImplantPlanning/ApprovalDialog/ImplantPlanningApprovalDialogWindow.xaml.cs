using System.Windows;
using DentalConfig;
using DentalData;

namespace DentalProcessorControls.ImplantPlanning.ApprovalDialog
{
    /// <summary>
    /// Asks the user to approve the implant planning of a jaw; Result is true only when approved.
    /// </summary>
    public partial class ImplantPlanningApprovalDialogWindow : Window
    {
        public ImplantPlanningApprovalDialogWindow(Jaw jaw)
        {
            InitializeComponent();

            Title = ConfigBase.Translation["DentalProcessorControls.ImplantPlanningApprovalDialog.Title"];
            string jawName = ConfigBase.Translation[jaw != null && jaw.IsUpperJaw ? "DentalProcessorControls.ImplantPlanningApprovalDialog.UpperJaw" : "DentalProcessorControls.ImplantPlanningApprovalDialog.LowerJaw"];
            messageTextBlock.Text = ConfigBase.Translation.StringFormat("DentalProcessorControls.ImplantPlanningApprovalDialog.Text", jawName);
            approveButton.Content = ConfigBase.Translation["DentalProcessorControls.ImplantPlanningApprovalDialog.Approve"];
            cancelButton.Content = ConfigBase.Translation["DentalProcessorControls.ImplantPlanningApprovalDialog.Cancel"];
        }

        /// <summary>
        /// True when the user approved the planning; closing the window otherwise leaves it false.
        /// </summary>
        public bool Result { get; private set; }

        private void ApproveButton_Click(object sender, RoutedEventArgs e)
        {
            Result = true;
            Close();
        }
    }
}
