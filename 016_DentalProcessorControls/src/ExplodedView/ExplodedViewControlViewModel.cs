using DentalData;
using DentalGUIHelper;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Windows.Threading;

namespace DentalProcessorControls.ExplodedView;

/// <summary>
/// The exploded view's groups of one jaw: teeth joined by a shared part (a bridge) form one group. Explode and
/// collapse animate every group frame by frame to its last or first frame; a group's own slider sets its step.
/// </summary>
public class ExplodedViewControlViewModel : INotifyPropertyChanged, IDisposable
{
    /// <summary>
    /// Explode runs every group to this frame and collapse to frame 0, one frame per timer tick.
    /// </summary>
    private const int lastFrame = 30;

    private readonly DispatcherTimer _animationTimer;
    private double _spacing = 2.5;
    private bool _isDisposed;

    public ExplodedViewControlViewModel(Jaw jaw, Scene scene)
    {
        Jaw = jaw;
        Scene = scene;
        Groups = new ObservableCollection<ExplodedGroup>();

        // Only groups holding at least one part that IsExplodedPart accepts are shown; a group of
        // teeth without such parts gets no entry.
        foreach (var teeth in GroupTeeth(jaw.Teeth))
        {
            if (teeth.SelectMany(t => t.Parts).Any(IsExplodedPart))
                Groups.Add(new ExplodedGroup(teeth, null));
        }
        // Runs after Groups is filled, since it only visits the groups already present.
        UpdateEndPositions();

        ExplodeCommand = new RelayCommand(_ => AnimateTo(lastFrame));
        CollapseCommand = new RelayCommand(_ => AnimateTo(0));

        // At 15 ms per tick, a full run over 30 frames takes about 450 ms.
        _animationTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(15) };
        _animationTimer.Tick += (s, e) => AnimateFrame();
    }

    public Jaw Jaw { get; }
    public Scene Scene { get; }
    public ObservableCollection<ExplodedGroup> Groups { get; }
    public ICommand ExplodeCommand { get; }
    public ICommand CollapseCommand { get; }

    /// <summary>
    /// Gap between two slots on top of the group's tallest part.
    /// </summary>
    public double Spacing
    {
        get { return _spacing; }
        set
        {
            // No equality check: setting the same value still recomputes end positions, replays
            // every group at its current frame and raises PropertyChanged.
            _spacing = value;
            UpdateEndPositions();
            foreach (var group in Groups)
                group.PlayAnimation();
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Ctrl+Shift+E: explodes while any group is collapsed, else collapses.
    /// </summary>
    public void HandleExplodeHotkey()
    {
        // Explodes when at least one group is not heading to the last frame; collapses only when
        // all are.
        AnimateTo(Groups.Any(g => g.TargetFrame < lastFrame) ? lastFrame : 0);
    }

    private static bool IsExplodedPart(ToothPart tp)
    {
        if (ToothPartTypeCollection.MergedParts.Contains(tp.PartType))
            return true;
        // Other types count only if they have a place in the part order and are neither the jaw's
        // scan data, the bite nor a manipulation object.
        return Utility.ToothPartTypeOrder.ContainsKey(tp.PartType) && !ToothPartTypeCollection.ScanDataOfJaw.Contains(tp.PartType)
            && tp.PartType != ToothPartType.Bite && tp.PartType != ToothPartType.ManipulationObject;
    }

    private static List<HashSet<Tooth>> GroupTeeth(IEnumerable<Tooth> teeth)
    {
        var groups = new List<HashSet<Tooth>>();
        foreach (var tooth in teeth)
        {
            // The tooth itself plus every tooth that shares one of its parts.
            var linked = tooth.Parts.SelectMany(p => p.Teeth).Append(tooth).ToHashSet();
            // Merging is transitive: if A shares a bridge with B and C shares one with B, all
            // three end in one group. The list is copied because groups is changed in the loop.
            var joined = groups.Where(g => g.Overlaps(linked)).ToList();
            foreach (var g in joined)
            {
                linked.UnionWith(g);
                groups.Remove(g);
            }
            groups.Add(linked);
        }
        return groups;
    }

    private void UpdateEndPositions()
    {
        foreach (var group in Groups)
        {
            foreach (var part in group.Parts)
                part._endPos = part._startPos + group._axis * (part.Offset * (group.MaxDistance + Spacing));
        }
    }

    private void AnimateTo(int frame)
    {
        foreach (var group in Groups)
            group.TargetFrame = frame;
        _animationTimer.Start();
    }

    private void AnimateFrame()
    {
        foreach (var group in Groups.Where(g => g.IsExploding))
        {
            // Math.Sign gives -1, 0 or 1, so a group moves one frame per tick toward its target.
            group.CurrentFrame += Math.Sign(group.TargetFrame - group.CurrentFrame);
            group.PlayAnimation();
        }
        // The timer runs until no group is still exploding.
        if (!Groups.Any(g => g.IsExploding))
            _animationTimer.Stop();
    }

    protected void OnPropertyChanged([CallerMemberName] string caller = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(caller));
    }

    public void Dispose()
    {
        if (_isDisposed)
            return;
        // The timer stops before the groups are disposed, so no later tick reaches a disposed
        // group.
        _animationTimer.Stop();
        foreach (var group in Groups)
            group.Dispose();
        _isDisposed = true;
    }

    public event PropertyChangedEventHandler PropertyChanged;
}
