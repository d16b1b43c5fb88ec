/*
 * Carries the list of parts that UnselectNotMatching deselected, sent through the MVVM Light
 * messenger for listeners.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight.Messaging;

namespace ZendeNo.InterOp._FENDELOR.ViewModel
{
	public class PartsDeselectedBecauseOfPartSelectionWithDifferentMaterialMessage : MessageBase
	{
        public PartsDeselectedBecauseOfPartSelectionWithDifferentMaterialMessage(List<PrintPartViewModel> parts)
		{
			this.PartsAffected = parts;
		}

		public List<PrintPartViewModel> PartsAffected { get; private set; }
	}
}
