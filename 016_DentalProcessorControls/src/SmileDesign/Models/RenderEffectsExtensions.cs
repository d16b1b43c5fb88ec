/*
 * Extension methods forward SollaDor apply and clear calls for a tooth part to the provider
 * classes, and a disposable guard holds a tooth part's render-effect disabled lock for a scope.
 * The guard has to be disposed to release the lock, and a second Dispose does nothing.
 */
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;
using System;

namespace DentalProcessorControls.SmileDesign.Models
{
	public static class RenderEffectsExtensions
	{
		public static void ApplySollaDorDecoupled(this ToothPart tp, bool forceUpdateOfValueSettings, bool forceRedraw, bool sollaDorEnabled, RenderEffectDrawMode sollaDorMode, SmileDesignDrawMode smileDesignDrawMode)
		{
			SmileDesignRenderEffectProvider.ApplySollaDorDecoupled(tp, forceUpdateOfValueSettings, forceRedraw, sollaDorEnabled, sollaDorMode, smileDesignDrawMode);
		}

		public static void ClearSollaDor(this ToothPart tp)
		{
			RenderEffectProvider.ClearSollaDor(tp);
		}
	}

	/// <summary>
	/// Disables render effects on a tooth part while this object lives. Dispose releases the lock
	/// and then refreshes SollaDor if the part is still alive.
	/// </summary>
	public class RenderEffectDisabledLockWithRefreshSollaDorOnDispose : IDisposable
	{
		protected ViewerObject.RenderEffectDisabledLock m_lock;

		/// <summary>
		/// Weak, so the guard does not keep the tooth part from being collected; Dispose skips the
		/// refresh when the part has been collected or is a disposed viewer object.
		/// </summary>
		protected WeakReference m_ref;

		private bool m_isDisposed;

		public RenderEffectDisabledLockWithRefreshSollaDorOnDispose(ToothPart toothPart)
			: this(toothPart, clearEffectOnAcquire: false)
		{
		}

		public RenderEffectDisabledLockWithRefreshSollaDorOnDispose(ToothPart toothPart, bool clearEffectOnAcquire)
		{
			// A null part leaves both fields null, so Dispose then only marks the guard disposed.
			if (toothPart != null)
			{
				m_ref = new WeakReference(toothPart);
				m_lock = toothPart.GetRenderEffectDisabledLock(clearEffectOnAcquire);
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// Repeated calls return here, so the lock is released and SollaDor refreshed at most
			// once.
			if (m_isDisposed)
			{
				return;
			}
			if (disposing)
			{
				if (m_lock != null)
				{
					m_lock.Dispose();
					m_lock = null;
				}
				if (m_ref != null)
				{
					ToothPart toothPart = m_ref.Target as ToothPart;
					if (toothPart != null && !toothPart.IsDisposedViewerObject)
					{
						SmileDesignRenderEffectProvider.RefreshSollaDor(toothPart, true, false);
					}
					m_ref = null;
				}
			}
			m_isDisposed = true;
		}
	}
}
