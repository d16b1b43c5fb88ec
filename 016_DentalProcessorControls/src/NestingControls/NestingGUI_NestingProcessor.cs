/*
 * Holds the state behind the nesting processor control: a reference to the control, the material
 * block type descriptor last used, and the current Nesting, which UpdateMainWindowTitle reads for
 * the material block ID.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using DentalBaseDotNet;
using DentalData;
using DentalNesting;
using DentalConfig;
using DentalGUIHelper;
using System.Windows.Threading;
using D = DentalData.Config;

using WeakReferenceT = DentalBaseDotNet.WeakReferenceT<DentalNesting.MaterialBlock>;
using DentalNesting.CNCControl;

namespace DentalProcessorControls.NestingControls
{
    public partial class NestingGUI
    {
        #region NestingProcessorControl

        /// <summary>
        /// A System.WeakReference, so this field alone does not keep the control alive.
        /// </summary>
        WeakReference _NestingProcessorControlRef;
        [NonSerialized]
        MaterialBlockTypeDescriptor m_MaterialBlockTypeDescriptorLastUsed;
        Nesting m_Nesting;
        #endregion
    }
}
