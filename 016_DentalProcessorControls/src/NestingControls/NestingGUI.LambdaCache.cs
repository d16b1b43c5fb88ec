/*
 * Supplies the predicates, selectors and event handlers that NestingGUI passes to filters and
 * events. LambdaCache holds no state and is reached through one shared instance. Each closure
 * class carries the values a handler or filter needs, such as a reconstruction list or the owning
 * NestingGUI. Those fields must be assigned before the handler runs or the filter is evaluated.
 */
using DentalBaseDotNet;
using DentalData.Config;
using DentalNesting;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Markup;

namespace DentalProcessorControls.NestingControls;

/// <summary>
/// Interaction logic for NestingGUI.xaml
/// </summary>
public partial class NestingGUI : UserControl, IDisposable, INotifyPropertyChanged, IComponentConnector
{
    [Serializable]
    private sealed partial class LambdaCache
    {
        /// <summary>
        /// LambdaCache has no fields besides this one, so a single shared instance serves every
        /// caller.
        /// </summary>
        public static readonly LambdaCache Instance = new LambdaCache();

        internal bool IsIrreversibleRemovalAllowed(Reconstruction rec)
        {
            object obj = rec;
            // The test passes for any non-null argument, so only a null reconstruction skips to
            // the false result.
            if (obj != null && (obj is Stabilizer || obj != null))
            {
                // Only an IsInCNCFile equal to true counts as being in the CNC file. With the
                // setting on, a reconstruction not in the file gives false. With the setting off,
                // the result is true whatever IsInCNCFile holds.
                return rec.IsInCNCFile == true || !ApplicationSettings.NestingStampOutReconstructionIrreversibleOnlyWhenInCNCFile;
            }
            return false;
        }

        internal bool IsPlainReconstructionPart(DentalBaseDotNet.ObjectPartInfo o)
        {
            // Material blocks and stabilizers are excluded even when the viewer object is also a
            // Reconstruction.
            return o.ViewerObject is Reconstruction && !(o.ViewerObject is MaterialBlock) && !(o.ViewerObject is Stabilizer);
        }

        internal bool RequiresSupports(Reconstruction r)
        {
            return r.CreateSupportsRequired;
        }

        internal bool IsNotAddedToNesting(Reconstruction rec)
        {
            return !rec.IsAddedToNesting;
        }

        internal bool HasExternalNestingInformation(Reconstruction rec)
        {
            return rec.HasExternalNestingInformation;
        }

        internal bool IsPremillAbutmentHolder(MachineMaterialHolderConfiguration x)
        {
            return x.IsPremillAbutment;
        }

        /// <summary>
        /// This method and the three after it return the same holder name, so any of them gives the
        /// same result.
        /// </summary>
        internal string GetHolderConfigurationName(MachineMaterialHolderConfiguration x)
        {
            return x.HolderConfigurationName;
        }

        internal string GetHolderConfigurationName2(MachineMaterialHolderConfiguration x)
        {
            return x.HolderConfigurationName;
        }

        internal string GetHolderConfigurationName3(MachineMaterialHolderConfiguration x)
        {
            return x.HolderConfigurationName;
        }

        internal string GetHolderConfigurationName4(MachineMaterialHolderConfiguration x)
        {
            return x.HolderConfigurationName;
        }
    }

    /// <summary>
    /// Owner.Nesting is used without a null check, so the owner's Nesting must exist when the event
    /// fires.
    /// </summary>
    private sealed class DeleteCanceledRecosClosure
    {
        public List<Reconstruction> recos;

        public NestingGUI owner;

        internal void OnDelRecosCanceled(object sender, EventArgs args)
        {
            using HourGlassHolder hourGlassHolder = new HourGlassHolder();
            // The hourglass stays up during the removal and is disposed when the using scope ends,
            // even if the call throws.
            owner.Nesting.RemoveReconstructionFromBlockUnrevertable(recos);
        }
    }

    private sealed class ForcedDeleteRecosClosure
    {
        public List<Reconstruction> recos;

        public NestingGUI owner;

        internal void OnForcedDelRecos(object sender, EventArgs args)
        {
            using HourGlassHolder hourGlassHolder = new HourGlassHolder();
            // The captured list is removed with externalReconstructionWithError set to false.
            owner.Nesting.RemoveReconstructionMaterialFromBlock(externalReconstructionWithError: false, recos);
        }
    }

    private sealed class EditReconstructionClosure
    {
        public Reconstruction rec;

        public NestingGUI owner;

        internal void OnEditReconstruction(object sender, EventArgs args)
        {
            owner.ShowEditReconstructionControl(rec, isAlreadyAdded: true);
        }
    }

    private sealed class ShowCastSpruesClosure
    {
        public bool isOn;

        public NestingGUI owner;

        internal void OnShowCastSprues(object sender, EventArgs args)
        {
            if (owner.Nesting != null)
            {
                // The visualizer flag is set to the opposite of the captured value: isOn true
                // hides it and false shows it. Nothing happens when Nesting is null.
                owner.Nesting.ShowFeatureLineVisualizer = !isOn;
            }
        }
    }

    private sealed class MergeReconstructionClosure
    {
        public List<Reconstruction> recos;

        internal bool IsNotMerged(Reconstruction o)
        {
            // Contains scans the captured list on every call, so a filter costs the list length
            // per element tested.
            return !recos.Contains(o);
        }
    }

    private sealed class ReplaceReconstructionClosure
    {
        public Reconstruction recOld;

        internal bool IsOldReconstruction(Tuple<Reconstruction, string, string, Matrix4> q)
        {
            // Only the first tuple item is compared, using == against the captured reconstruction.
            return q.Item1 == recOld;
        }
    }

    private sealed class PreformRecosClosure
    {
        public List<Reconstruction> preformRecos;

        internal bool IsPreform(Reconstruction r)
        {
            return preformRecos.Contains(r);
        }
    }

    private sealed class PremillHolderClosure
    {
        public MachineDescriptor machineDescriptor;

        public Reconstruction rec;

        public MaterialBlockSlot preferredMachineSlot;

        internal bool IsHolderSupported(MachineMaterialHolderConfiguration x)
        {
            // The captured machine descriptor and reconstruction are paired with each holder and
            // passed to the premill abutment library check.
            return PremillAbutments.IsPremillAbutmentLibrarySupportedForHolder(machineDescriptor, rec, x);
        }

        internal bool IsPreferredHolder(MachineMaterialHolderConfiguration holders)
        {
            // Holders are matched by exact name, and preferredMachineSlot must be set before this
            // runs.
            return holders.HolderConfigurationName == preferredMachineSlot.HolderName;
        }
    }
}
