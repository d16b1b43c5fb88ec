/*
 * Builds an exploded view of one or more teeth by wrapping each tooth part in an
 * ExplodedToothPart, whose shared mesh is added to the part's viewer, and moving those meshes
 * along a group axis. The constructor taking a tooth set gives parts slot offsets from
 * Utility.ToothPartTypeOrder and sets MaxDistance from the tallest mesh. It then averages the
 * teeth axes and closes gaps between offsets. The other constructors put their parts at offset 0
 * and use the fallback axis. Step, NormStep and CurrentFrame are kept in step with each other, and
 * setting Step picks one of 30 frames and calls PlayAnimation to place each mesh at an eased point
 * derived from its _startPos and _endPos.
 */
using EnumerableExtensions;

using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalGUIHelper;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Media;

namespace DentalProcessorControls.ExplodedView;

public class ExplodedGroup : INotifyPropertyChanged, IDisposable
{
    /// <summary>
    /// Number of frames that spans the whole MaxDistance.
    /// </summary>
    private const double frameCount = 30d;

    /// <summary>
    /// Offsets taken by parts created in CreateExplodedParts; CorrectOffsets closes the gaps among
    /// slots 1 to 6 that are missing from this set.
    /// </summary>
    private HashSet<int> _usedSlots = new HashSet<int>();
    private HashSet<Tooth> _members;
    /// <summary>
    /// Assigned by SetAxis or UseFallbackAxis.
    /// </summary>
    public Vec3 _axis;
    private int currentFrame;
    private double step;
    private bool hasStep = true;

    private bool _isDisposed;
    private double spacing = 2.5;
    /// <summary>
    /// Last translation applied by SetJawPosition, undone before the next one is applied.
    /// </summary>
    private Vec3 _currentOffset = new Vec3(0, 0, 0);

    public Vec3 GroupCenter { get; set; }

    public string ToothNumbers { get; private set; }

    public ObservableCollection<ExplodedToothPart> Parts { get; private set; }
    public IReadOnlyCollection<Tooth> Members => _members;
    /// <summary>
    /// Upper bound for ExplodedToothPart.Offset; it stays int.MaxValue until CorrectOffsets sets
    /// it.
    /// </summary>
    public int MaxOffset { get; private set; }

    /// <summary>
    /// Assigned only by the constructor taking a tooth set and a bool; the other constructors leave
    /// it at 0.
    /// </summary>
    public double MaxDistance { get; private set; }

    public bool HasStep
    {
        get
        {
            return hasStep;
        }
        set
        {
            hasStep = value;
            OnPropertyChanged("HasStep");
        }
    }

    /// <summary>
    /// Step as a fraction of MaxDistance, e.g. MaxDistance 10 and NormStep 0.5 give Step 5, which
    /// is frame 15.
    /// </summary>
    public double NormStep
    {
        get
        {
            return step / MaxDistance;
        }
        set
        {
            Step = (value * MaxDistance);
        }
    }

    public double Step
    {
        get
        {
            return step;
        }
        set
        {
            step = value;

            // Maps the distance to a frame, e.g. MaxDistance 8 and value 2 give 30 * 0.25 = 7.5,
            // which Math.Round rounds to even, giving 8.
            var frame = (int)Math.Round(frameCount * (value / MaxDistance), 0);
            // Writes the backing field so the frame is not turned back into a step; TargetFrame
            // equals the current frame, so IsExploding becomes false.
            TargetFrame = currentFrame = frame;
            PlayAnimation();

            OnPropertyChanged("Step");
            StepChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public bool IsExploding => HasStep && TargetFrame != CurrentFrame;
    public int CurrentFrame
    {
        get { return currentFrame; }
        // Unlike Step, this setter neither runs PlayAnimation nor raises StepChanged; it only
        // derives step, e.g. frame 15 with MaxDistance 10 gives 5.
        set
        {
            currentFrame = value;
            step = value / frameCount * MaxDistance;
            OnPropertyChanged("Step");
        }
    }

    public int TargetFrame { get; set; }

    /// <summary>
    /// The unbounded MaxOffset keeps the Offset setter from clamping while CorrectOffsets
    /// decrements offsets.
    /// </summary>
    private ExplodedGroup()
    {
        MaxOffset = int.MaxValue;
        Parts = new ObservableCollection<ExplodedToothPart>();
    }

    public ExplodedGroup(Tooth tooth, ExplodedGroup parentGroup)
        : this(new HashSet<Tooth> { tooth }, parentGroup)
    { }

    public ExplodedGroup(IEnumerable<Tooth> teeth, ExplodedGroup parentGroup)
        : this(new HashSet<Tooth>(teeth), parentGroup, false)
    {
    }

    /// <summary>
    /// Members come only from the teeth of the first part, and First throws on an empty set; null
    /// or disposed parts are skipped, and every part gets offset 0.
    /// </summary>
    public ExplodedGroup(HashSet<ToothPart> toothParts)
        : this()
    {
        _members = new HashSet<Tooth>(toothParts.First().Teeth);
        ToothNumbers = ToothList.ToothNumbersForDisplay(Members, true);

        foreach (var tp in toothParts)
        {
            if (tp != null && !tp.IsDisposedViewerObject)
                Parts.Add(new ExplodedToothPart(tp, 0, null, this));
        }

        // UseFallbackAxis reads Parts[0], so at least one part must have been added.
        UseFallbackAxis();

        Parts.ForEach(a =>
        {
            a._startPos = a.CurrentTranslation;
        });

        UpdateGroupCenter();
    }

    /// <summary>
    /// The order matters: CreateExplodedParts fills Parts and _usedSlots, which SetDistance,
    /// SetAxis (through its fallback) and CorrectOffsets then read.
    /// </summary>
    public ExplodedGroup(HashSet<Tooth> teeth, ExplodedGroup parentGroup, bool prioMergedParts)
        : this()
    {
        _members = teeth;
        ToothNumbers = ToothList.ToothNumbersForDisplay(Members, true);

        CreateExplodedParts(parentGroup, prioMergedParts);
        MaxDistance = SetDistance();
        SetAxis();
        CorrectOffsets();

        // Start positions are taken only after the offsets are final.
        Parts.ForEach(a =>
        {
            a._startPos = a.CurrentTranslation;
        });

        UpdateGroupCenter();
    }

    public ExplodedGroup(ToothPart toothPart)
        : this()
    {
        // The members are every tooth the single part belongs to.
        _members = new HashSet<Tooth>(toothPart.Teeth);
        ToothNumbers = ToothList.ToothNumbersForDisplay(Members, true);

        Parts.Add(new ExplodedToothPart(toothPart, 0, null, this));

        UseFallbackAxis();

        Parts.ForEach(a =>
        {
            a._startPos = a.CurrentTranslation;
        });

        UpdateGroupCenter();
    }

    public event EventHandler StepChanged;

    private void UpdateGroupCenter()
    {
        // Averages the bounding box centers of all parts; Average throws if Parts is empty.
        var avgX = Parts.Select(a => a.ToothPart.BoundingBox.Center).Average(a => a.x);
        var avgY = Parts.Select(a => a.ToothPart.BoundingBox.Center).Average(a => a.y);
        var avgZ = Parts.Select(a => a.ToothPart.BoundingBox.Center).Average(a => a.z);

        GroupCenter = new Vec3(avgX, avgY, avgZ);
    }

    /// <summary>
    /// Adds merged parts at slot 1 first, then each ordered part type at its table offset. Bite and
    /// manipulation object parts come last and are added only when a preparation limit, tissue
    /// level or original preparation limit part was found; if several teeth have one, the last one
    /// seen is used.
    /// </summary>
    private void CreateExplodedParts(ExplodedGroup parentGroup, bool prioMergedParts)
    {
        ToothPart bp = null;
        ToothPart op = null;
        bool hasBite = false;
        bool hasCO = false;
        foreach (var tp in _members.SelectMany(a => a.Parts).Where(@_ => ToothPartTypeCollection.MergedParts.Contains(@_.PartType) && !Parts.Any(elem => elem.ToothPart == @_)))
        {
            var etp = new ExplodedToothPart(tp, 1, parentGroup, this);
            if (!Parts.Any(a => a.ToothPart == etp.ToothPart))
                Parts.Add(etp);
                
            etp.isMergedPart = true;
            _usedSlots.Add(1);
        }

        foreach (var tooth in _members)
        {
            // Checked per tooth before its parts, so a CancellousIntact part of this tooth is
            // shifted two slots, e.g. an order value of 3 becomes 5.
            if (tooth.Parts.Any(a => a.PartType == ToothPartType.CancellousOcclusion))
                hasCO = true;

            foreach (var tp in tooth.Parts)
            {
                // Part types without an entry in the order table are never shown.
                if (!Utility.ToothPartTypeOrder.ContainsKey(tp.PartType))
                    continue;
                if (tp.PartType == ToothPartType.Bite)
                {
                    bp = tp;
                    continue;
                }
                if (tp.PartType == ToothPartType.ManipulationObject)
                {
                    op = tp;
                    continue;
                }
                if (tp.PartType == ToothPartType.PreparationLimit || tp.PartType == ToothPartType.TissueLevel || tp.PartType == ToothPartType.OriginalPreparationLimit)
                    hasBite = true;
                // Skips parts already added, such as merged parts from the first loop.
                if (Parts.Any(elem => elem.ToothPart == tp))
                    continue;
                if (ToothPartTypeCollection.ScanDataOfJaw.Contains(tp.PartType))
                    continue;

                var offset = Utility.ToothPartTypeOrder[tp.PartType];
                if (tp.PartType == ToothPartType.CancellousIntact && hasCO)
                    offset += 2;

                Parts.Add(new ExplodedToothPart(tp, offset, parentGroup, this));
                _usedSlots.Add(offset);
            }
        }

        if (hasBite)
        {
            if (bp != null)
            {
                var offset = Utility.ToothPartTypeOrder[bp.PartType];
                Parts.Add(new ExplodedToothPart(bp, offset, parentGroup, this));
                _usedSlots.Add(offset);
            }

            if (op != null)
            {
                var offset = Utility.ToothPartTypeOrder[op.PartType];
                Parts.Add(new ExplodedToothPart(op, offset, parentGroup, this));
                _usedSlots.Add(offset);
            }
        }
    }

    private double SetDistance()
    {
        // Uses the largest z extent among the meshes; it is 0 when no part has a mesh.
        return Parts.Any(a => a.SharedMesh != null) ? Parts.Where(a => a.SharedMesh != null).Max(a => a.SharedMesh.BoundingBox.Extends.z) : 0;
    }

    /// <summary>
    /// Averages the chosen axis of every non-pontic tooth whose axis is roughly normal, without
    /// normalizing the result, e.g. (0,0,1) and (0,1,0) give (0,0.5,0.5); with no such tooth it
    /// uses the fallback axis.
    /// </summary>
    public void SetAxis(InsertionDirections dir = InsertionDirections.Occlusal)
    {
        Vec3 GetAxis(Tooth t)
        {
            return dir switch
            {
                InsertionDirections.Occlusal => t.AxisOcclusalForSegmentation,
                InsertionDirections.Insertion => t.AxisInsertion,
                _ => Vec3.Zero,
            };
        }

        List<Vec3> axes = [];
        foreach (Tooth tooth in _members)
        {
            Vec3 axis = GetAxis(tooth);
            if (Utility.IsRoughlyNormal(axis) && !ReconstructionTypeCollection.Pontics.Contains(tooth.ReconstructionType))
                axes.Add(axis);
        }

        bool hasValidAxes = axes.Count > 0;

        Vec3 avgAxis = Vec3.Zero;
        if (hasValidAxes)
        {
            foreach (var axis in axes)
                avgAxis += axis;

            avgAxis /= axes.Count;

            _axis = avgAxis;
        }
        else
        {
            UseFallbackAxis();
        }
    }

    private void CorrectOffsets()
    {
        // A group with merged parts keeps its offsets and allows at most offset 1.
        if (Parts.Any(a => a.isMergedPart))
        {
            MaxOffset = 1;
            return;
        }

        HashSet<int> emptyOffsets = new HashSet<int>();
        for (int i = 1; i <= 6; i++)
        {
            emptyOffsets.Add(i);
        }

        emptyOffsets.ExceptWith(_usedSlots);

        // Gaps are handled from the highest down. With used slots {1,3,5}, gap 4 turns 5 into 4,
        // then gap 2 turns 3 into 2 and 4 into 3, giving 1, 2 and 3. Going upward would give 1, 2
        // and 4.
        foreach (var emptyOffset in emptyOffsets.OrderByDescending(elem => elem))
        {
            foreach (var part in Parts)
            {
                if (part.Offset > emptyOffset)
                    part.Offset--;
            }
        }

        // MaxOffset becomes the highest compacted offset, or 0 if every part sits at 0.
        MaxOffset = 0;
        foreach(var part in Parts)
        {
            if (part.Offset > MaxOffset)
                MaxOffset = part.Offset;
        }
    }

    /// <summary>
    /// For every part with a mesh, takes off the translation of the last frame, then applies the
    /// eased translation for CurrentFrame to parts with a non-zero offset.
    /// </summary>
    public void PlayAnimation()
    {
        foreach (var part in Parts)
        {
            if (part.SharedMesh == null)
                continue;
            part.SharedMesh.Move(-part.CurrentTranslation, false);

            if (part.Offset != 0)
            {
                var delta = part._startPos - part._endPos;
                var offset = part._startPos + delta * EaseAnim(CurrentFrame);
                part.CurrentTranslation = -offset;
                part.SharedMesh.Move(-offset, false);
            }
        }
    }

    /// <summary>
    /// Ease-in-out curve t²/(2t²−2t+1) with t = frame/30: frame 10 gives 0.2, frame 15 gives 0.5,
    /// frame 30 gives 1, and frames below 1 give 0.
    /// </summary>
    private double EaseAnim(int frame)
    {
        if (frame < 1)
            return 0;

        var t = frame / frameCount;
        var t2 = 1.0 * t * t;
        var to = t2 / (2 * (t2 - t) + 1);
        return to;
    }

    /// <summary>
    /// Points along −Z for an upper part when the jaw has lower teeth, and along +Z otherwise; it
    /// needs Parts[0] and a non-null IsUpper.
    /// </summary>
    public void UseFallbackAxis()
    {
        _axis = Parts[0].ToothPart.IsUpper.Value && Parts[0].ToothPart.Jaw.LowerTeeth != null && Parts[0].ToothPart.Jaw.LowerTeeth.Count > 0
            ? -Vec3.AxisZ
            : Vec3.AxisZ;
    }

    /// <summary>
    /// The translation is absolute: with a previous offset of (0,0,2) and a new one of (0,0,5),
    /// each mesh moves by −2 and then by +5 on z.
    /// </summary>
    public void SetJawPosition(Vec3 translation)
    {
        var previousOffset = _currentOffset;
        foreach (ExplodedToothPart theExplodedToothPart in Parts)
        {
            theExplodedToothPart.SharedMesh?.Move(-previousOffset, false);

            theExplodedToothPart.SharedMesh?.Move(translation, false);
        }
        _currentOffset = translation;
    }

    public override string ToString()
    {
        return $"Group: {ToothNumbers}, Step: {Step}, CurrentFrame {CurrentFrame}, TargetFrame {TargetFrame}, IsLower {Members.Any(a => a.IsLower == true)}, IsUpper {Members.Any(a => a.IsUpper == true)}";
    }

    protected void OnPropertyChanged([CallerMemberName] string caller = "")
    {
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(caller));
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Disposes the parts only on the first explicit call; the flag is set in every case.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (!_isDisposed)
            {
                foreach (var part in Parts)
                {
                    part.Dispose();
                }
            }
        }

        _isDisposed = true;
    }

    public event PropertyChangedEventHandler PropertyChanged;
}


/// <summary>
/// Wraps one tooth part with its own shared mesh and a slot offset that controls how it moves in
/// the exploded animation.
/// </summary>
public class ExplodedToothPart : IDisposable, INotifyPropertyChanged
{
    private bool _disposed;
    private int _offset;

    public ExplodedGroup Owner { get; private set; }

    /// <summary>
    /// Clamps to the range 0 to Owner.MaxOffset, e.g. 5 becomes 3 when MaxOffset is 3, and raises
    /// the three notifications only when the stored value changes.
    /// </summary>
    public int Offset
    {
        get { return _offset; }
        set
        {
            int newOffset = value;
            if(newOffset > Owner.MaxOffset)
            {
                newOffset = Owner.MaxOffset;
            }
            else if(newOffset < 0)
            {
                newOffset = 0;
            }

            if(newOffset != _offset)
            {
                _offset = newOffset;
                if(PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Offset"));
                    PropertyChanged(this, new PropertyChangedEventArgs("CanDecrementOffset"));
                    PropertyChanged(this, new PropertyChangedEventArgs("CanIncrementOffset"));
                }
            }
        }
    }

    public ToothPart ToothPart { get; private set; }
    public ViewerObject SharedMesh { get; private set; }

    /// <summary>
    /// Captured by the owning group after construction as the start of the animation.
    /// </summary>
    public Vec3 _startPos;
    public Vec3 _endPos;
    public Vec3 CurrentTranslation { get; set; }
    public bool isMergedPart;

    public bool CanDecrementOffset => Offset > 0;
    public bool CanIncrementOffset => Offset < Owner.MaxOffset;
    public string Name => ConfigBase.Translation[ToothPart.PartType.ToString()];    

    /// <summary>
    /// The constructor sets _offset directly, so the starting value is not clamped. If no mesh can
    /// be created it returns early, and PlayAnimation and SetJawPosition then skip this part.
    /// </summary>
    public ExplodedToothPart(ToothPart toothPart, int offset, ExplodedGroup parentGroup, ExplodedGroup owningGroup)
    {
        Owner = owningGroup;

        ToothPart = toothPart;
        _offset = offset;

        SharedMesh = MeshFactoryDotNet.CreateSharedMesh(toothPart, null);
        if (SharedMesh == null)
            return;

        SharedMesh.RenderMaterial = Config.ColorParams.GetRenderMaterial(toothPart.PartType);

        SharedMesh.Opacity = toothPart.Opacity;
        SharedMesh.Show2DTexturing = toothPart.Show2DTexturing;

        toothPart.Viewer.AddObject(SharedMesh);

        // Attaches the mesh as a child of the parent group's first mesh, so that part must have a
        // mesh.
        if (parentGroup != null)
        {
            parentGroup.Parts[0].SharedMesh.ChildObjectAdd(SharedMesh, false);
        }

        // Builds a visibility group name from the translated word Tooth or Teeth and the tooth
        // numbers of the owning group.
        var vg = new StringBuilder(@"ExplodedView\");
        vg.AppendFormat("{0}: ", ConfigBase.Translation[owningGroup.Members.Count > 1 ? "Teeth" : "Tooth"]);
        vg.Append(ToothList.ToothNumbersForDisplay(owningGroup.Members, true));

        SharedMesh.NameShort = toothPart.PartType.ToString();
        SharedMesh.VisibilityGroupName = vg.ToString();
        SharedMesh.VisibilityGroupColor = System.Drawing.Color.Orange;
        SharedMesh.Visible = toothPart.Visible;
    }

    public override string ToString()
    {
        return "Part: " + Name;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Disposes the mesh only on the first explicit call.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (!_disposed)
            {
                SharedMesh?.Dispose();
            }
        }
        _disposed = true;
    }

    public event PropertyChangedEventHandler PropertyChanged;
}
