/*
 * Holds the bindable state of one library combo box row: preview image and mirroring flag,
 * background brush, file and display names, tooltip, enabled state, and the underlying library
 * entry as an untyped object. Every setter stores its value and raises a property change through
 * the base class without comparing old and new values, so assigning the same value still notifies
 * bindings.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using DentalConfig.ComponentModel;
using DentalConfig.GenericLibrary;

// ReSharper disable ExplicitCallerInfoArgument

namespace DentalProcessorControls.Utility;

public class LibraryComboBoxEntry : NotifyPropertyChangedBase
{
    public ImageSource PreviewImage
    {
        get {
            return _previewImage;
        }
        set {
            _previewImage = value;
            OnPropertyChanged( nameof( PreviewImage ) );
        }
    }

    public SolidColorBrush BackgroundColorBrush
    {
        get {
            return _backgroundColorBrush;
        }
        set {
            _backgroundColorBrush = value;
            OnPropertyChanged( nameof( BackgroundColorBrush ) );
        }
    }

    public string FileName
    {
        get {
            return _fileName;
        }
        set {
            _fileName = value;
            OnPropertyChanged( nameof( FileName ) );
        }
    }

    public string Name
    {
        get {
            return _name;
        }
        set {
            _name = value;
            OnPropertyChanged( nameof( Name ) );
        }
    }

    public string DisplayName
    {
        get
        {
            // Falls back to Name when no display name, or an empty one, was set. Setting Name
            // raises only Name, so views bound here refresh only when DisplayName or
            // DisplayNameSuffix changes.
            if( !string.IsNullOrEmpty( _displayName) )
                return _displayName;

            return Name;
        }
        set
        {
            _displayName = value;
            OnPropertyChanged( nameof( DisplayName ) );
            // DisplayNameWithSuffix is computed from this value, so its bindings are notified too.
            OnPropertyChanged( nameof( DisplayNameWithSuffix ) );
        }
    }

    /// <summary>
    /// Concatenation treats a null suffix as empty, so with no suffix this equals DisplayName.
    /// </summary>
    public string DisplayNameWithSuffix => DisplayName + DisplayNameSuffix;

    public string DisplayNameSuffix
    {
        get {
            return _displayNameSuffix;
        }
        set
        {
            _displayNameSuffix = value;
            OnPropertyChanged( nameof( DisplayNameSuffix ) );
            OnPropertyChanged( nameof( DisplayNameWithSuffix ) );
        }
    }

    public string ToolTip
    {
        get {
            return _toolTip;
        }
        set {
            _toolTip = value;
            OnPropertyChanged( nameof( ToolTip ) );
        }
    }

	public bool MirrorPreviewImage
	{
		get {
			return _mirrorPreviewImage;
		}
		set {
			_mirrorPreviewImage = value;
			OnPropertyChanged( nameof( MirrorPreviewImage ) );
		}
	}
		
	/// <summary>
	/// Rows start enabled.
	/// </summary>
	private bool _isEnabled = true;
	public bool IsEnabled
	{ 
		get { return _isEnabled; } 
		set {
            _isEnabled = value;
            OnPropertyChanged( nameof( IsEnabled ) );
        }
	}

	private ImageSource _previewImage;
    private SolidColorBrush _backgroundColorBrush;
    private string _fileName;
    private string _name;
    private string _displayName;
    private string _displayNameSuffix;
    private string _toolTip;
    private bool _mirrorPreviewImage;
	/// <summary>
	/// Typed as object, so callers must cast back to the entry type they stored.
	/// </summary>
	private object _libraryEntry;

	public object LibraryEntry
	{
		get { return _libraryEntry; }
		set
		{
			_libraryEntry = value;
			OnPropertyChanged(nameof(LibraryEntry));
		}
	}
}
