/*
 * Turns mouse input in a 3D scene into point selection on a
 * GothicArchTracerAutoRegistrationViewModel. The scene comes from the view model whenever the
 * DataContext changes. The scene's events are subscribed or unsubscribed on Loaded, Unloaded,
 * IsEnabled changes and scene swaps. Right-button state is tracked from the raw mouse events so
 * that object handlers do nothing while the right button is held. Left-button presses and moves
 * over an object pass a global hit position to the view model, and a left-button release awaits
 * its UpdatePointSelection.
 */
using DentalBaseDotNet;
using DentalConfig.TypeExtensions;
using DentalData;
using DentalProcessorControls.GothicArchTracer.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace DentalProcessorControls.GothicArchTracer.Views
{
	/// <summary>
	/// Interaction logic for GothicArchTracerAutoRegistrationControl.xaml
	/// </summary>
	public partial class GothicArchTracerAutoRegistrationControl : System.Windows.Controls.UserControl
	{
		#region Dependency Properties

		/// <summary>
		/// Dependency property backing WasRegistrationDone, registered with a default of false.
		/// </summary>
		public static readonly DependencyProperty WasRegistrationDoneProperty = DependencyProperty.Register(nameof(WasRegistrationDone), typeof(bool), typeof(GothicArchTracerAutoRegistrationControl), new PropertyMetadata(false));

		#endregion
		#region Data

		private IScene _scene;
		/// <summary>
		/// Set by Loaded and cleared by Unloaded. The Scene setter attaches handlers only while
		/// this is true.
		/// </summary>
		private bool _loaded = false;

		/// <summary>
		/// Set on a right-button press and cleared on its release. While it is true, all three
		/// object handlers return without touching the selection.
		/// </summary>
		bool _rightMouseButtonDown = false;

		#endregion
		#region Getter

		public GothicArchTracerAutoRegistrationViewModel DataContextAsGothicArchTracerAutoRegistrationViewModel
		{
			get { return DataContext.As<GothicArchTracerAutoRegistrationViewModel>(); }
		}

		#endregion
		#region Properties

		public bool WasRegistrationDone
		{
			get { return (bool)GetValue(WasRegistrationDoneProperty); }
			set { SetValue(WasRegistrationDoneProperty, value); }
		}

		public IScene Scene
		{
			get { return _scene; }
			set
			{
				// Handlers are removed from the old scene before the field is replaced, because
				// DetachMouseEvents works on the current Scene.
				if (_scene != null)
				{
					DetachMouseEvents();
				}
				_scene = value;

				// When the control is not loaded yet, the Loaded handler attaches to the scene
				// later.
				if (_scene == null || !_loaded)
				{
					return;
				}

				AttachMouseEvents();
			}
		}

		#endregion

		#region Init

		public GothicArchTracerAutoRegistrationControl()
		{
			InitializeComponent();
			Loaded += GothicArchTracerAutoRegistrationControl_Loaded;
			Unloaded += GothicArchTracerAutoRegistrationControl_Unloaded;
			IsEnabledChanged += GothicArchTracerAutoRegistrationControl_IsEnabledChanged;
			DataContextChanged += GothicArchTracerAutoRegistrationControl_DataContextChanged;
		}
		private void GothicArchTracerAutoRegistrationControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			Scene = DataContextAsGothicArchTracerAutoRegistrationViewModel?.Scene;
		}
		private void GothicArchTracerAutoRegistrationControl_Loaded(object sender, RoutedEventArgs e)
		{
			_loaded = true;
			AttachMouseEvents();
		}
		private void GothicArchTracerAutoRegistrationControl_Unloaded(object sender, RoutedEventArgs e)
		{
			_loaded = false;
			DetachMouseEvents();
		}

		private void AttachMouseEvents()
		{
			// Detaching first means repeated calls from Loaded, IsEnabledChanged and the Scene
			// setter never leave duplicate subscriptions.
			DetachMouseEvents();

			//After this method Scene_OnMouseUpObject and Scene_OnMouseDownObject working
			if (Scene != null)
			{
				Scene.MouseDown += Scene_MouseDown;
				Scene.MouseUp += Scene_MouseUp;
				Scene.OnMouseUpObject += Scene_OnMouseUpObject;
				Scene.OnMouseDownObject += Scene_OnMouseDownObject;
				Scene.OnMouseMoveOverObject += Scene_OnMouseMoveOverObject;
			}
		}
		private void DetachMouseEvents()
		{
			//Detaches the event listeners so they are not attempted to be
			//relaunched on this instance (causing exceptions)
			if (Scene != null)
			{
				Scene.MouseDown -= Scene_MouseDown;
				Scene.MouseUp -= Scene_MouseUp;
				Scene.OnMouseUpObject -= Scene_OnMouseUpObject;
				Scene.OnMouseDownObject -= Scene_OnMouseDownObject;
				Scene.OnMouseMoveOverObject -= Scene_OnMouseMoveOverObject;
			}
		}

		#endregion
		#region Event Handling

		private void Scene_MouseDown(object sender, MouseEventArgs e)
		{
			// These are Windows Forms mouse events, so the button is compared with
			// MouseButtons.Right.
			if (e != null && e.Button == MouseButtons.Right)
			{
				_rightMouseButtonDown = true;
			}
		}
		private void Scene_MouseUp(object sender, MouseEventArgs e)
		{
			if (e != null && e.Button == MouseButtons.Right)
			{
				_rightMouseButtonDown = false;
			}
		}

		private void Scene_OnMouseDownObject(ViewerMouseEventArgs argsMayBeNull)
		{
			if (DataContext == null) { return; }

			if (_rightMouseButtonDown) { return; }
			// Only the left button selects points; a null argument or any other button is ignored.
			if (argsMayBeNull == null || argsMayBeNull.Button != MouseButtons.Left) { return; }
			if (argsMayBeNull.ViewerObject == null || argsMayBeNull.ViewerObject.Viewer == null) { return; }
			if (argsMayBeNull.ViewerObject == null) { return; }

			// The event is marked as handled before the view model is updated.
			argsMayBeNull.IgnoreFurtherEvents = true;

			//This ensures ViewerObject is not null and that we hit an actual object
			Vec3 pos = argsMayBeNull.ObjectPartInfo.LocationGlobal;

			//Update the selection for manual registration using left mouse button
			DataContextAsGothicArchTracerAutoRegistrationViewModel?.UpdatePointSelectionOnMouseDownObject(pos);
		}

		private void Scene_OnMouseMoveOverObject(ViewerMouseEventArgs argsMayBeNull)
		{
			if (DataContext == null) { return; }

			if (_rightMouseButtonDown) { return; }
			if (argsMayBeNull == null || argsMayBeNull.Button != MouseButtons.Left) { return; }
			if (argsMayBeNull.ViewerObject == null || argsMayBeNull.ViewerObject.Viewer == null) { return; }
			if (argsMayBeNull.ViewerObject == null) { return; }

			argsMayBeNull.IgnoreFurtherEvents = true;

			//This ensures ViewerObject is not null and that we hit an actual object
			Vec3 pos = argsMayBeNull.ViewerObject.findRayIntersection(argsMayBeNull.ViewerObject.Viewer.MouseRay).LocationGlobal;

			//Update the selection using left mouse button
			DataContextAsGothicArchTracerAutoRegistrationViewModel?.UpdatePointSelectionOnMouseOverObject(pos);
		}

		/// <summary>
		/// async void because this is an event handler; it awaits the view model's selection update
		/// after a left-button release on an object.
		/// </summary>
		private async void Scene_OnMouseUpObject(ViewerMouseEventArgs argsMayBeNull)
		{
			if (DataContextAsGothicArchTracerAutoRegistrationViewModel != null)
			{
				if (!_rightMouseButtonDown)
				{
					// The null-conditional access lets a null argument yield a null object, and
					// the checks below then skip the update.
					ViewerObject vo = argsMayBeNull?.ViewerObject;
					if (vo != null && vo.Viewer != null && argsMayBeNull != null && argsMayBeNull.Button == MouseButtons.Left)
					{
						argsMayBeNull.IgnoreFurtherEvents = true;
						await DataContextAsGothicArchTracerAutoRegistrationViewModel.UpdatePointSelection();
					}
				}
			}
		}

		private void GothicArchTracerAutoRegistrationControl_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Disabling the control stops all scene handling; enabling it subscribes again through
			// AttachMouseEvents.
			if ((bool)e.NewValue)
			{
				AttachMouseEvents();
			}
			else
			{
				DetachMouseEvents();
			}
		}

		#endregion
	}
}
