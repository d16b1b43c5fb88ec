/*
 * Extension helpers that let callers use integer tooth numbers with a tooth selection control
 * whose tooth controls are keyed by strings. They convert neighbour ids back to ints, list tooth
 * controls per jaw, and find which tooth control holds the connector between two neighbouring
 * teeth. Jaw membership splits tooth numbers at 28, and teeth within a jaw are ordered by their
 * extended number, which also defines the adjacent pairs returned as connectors.
 */
using DentalData;
using System;
using System.Collections.Generic;
using System.Linq;
using WPFToothSelectionControlv2;

namespace ToothSelectionControlExtensionMethods
{
    public static class ToothSelectionControlExtensions
    {
		//TOOTHCONTROL METHODS
		public static ToothControl Get(this ToothSelectionControl tsc, int ToothNumber)
		{
			return tsc[ToothNumber.ToString()];
		}

		public static ToothControl Get(this ToothSelectionControl tsc, Tooth tooth)
		{
			return tsc[tooth.ToothNumber.ToString()];
		}

		public static int GetMesialToothIdForTooth(this WPFToothSelectionControlv2.ToothSelectionControl tsc, int ToothNumber)
		{
			int outInt;
			// If the returned id does not parse, TryParse leaves outInt at 0, so 0 means no usable
			// neighbour.
			int.TryParse(tsc.GetMesialToothIdForTooth("" + ToothNumber), out outInt);
			return outInt;
		}

		public static int GetDistalToothIdForTooth(this WPFToothSelectionControlv2.ToothSelectionControl tsc, int ToothNumber)
		{
			int outInt;
			int.TryParse(tsc.GetDistalToothIdForTooth("" + ToothNumber), out outInt);
			return outInt;
		}

		public static int GetToothNumber(this ToothControl tc)
		{
			int ToothNumber;
			// A ToothId that is not numeric yields 0.
			int.TryParse(tc.ToothId, out ToothNumber);
			return ToothNumber;
		}

		public static IEnumerable<ToothControl> GetToothControls(this ToothSelectionControl tsc, IEnumerable<int> toothNumbers)
		{
			List<ToothControl> toothControls = new List<ToothControl>();

			foreach(int toothNumber in toothNumbers)
			{
				toothControls.Add(tsc.Get(toothNumber));
			}
			return toothControls;
		}

		//Gets all possible tooth controls
		public static IEnumerable<ToothControl> GetToothControls(this ToothSelectionControl tsc)
		{
			return tsc.GetToothControls(new List<int>(Tooth.AllToothNumbers));
		}

		//Gets all possible tooth controls, ordered by the jaw
		public static IEnumerable<ToothControl> GetToothControlsAlongJaw(this ToothSelectionControl tsc, bool upperJaw)
		{
			List<ToothControl> toothControls = new List<ToothControl>();
			List<int> toothNumbersInJaw = AllTeethInJaw(upperJaw);

			foreach (int toothNumber in toothNumbersInJaw)
			{
				toothControls.Add(tsc.Get(toothNumber));
			}
			return toothControls;
		}

		// Gets the tooth control that contains the two provided tooth ids
		public static ToothControl GetToothControlForConnector(this ToothSelectionControl tsc, int toothNumberA, int toothNumberB)
		{
			// A connector lives on the tooth whose mesial neighbour is the other tooth, so
			// argument order does not matter: if B is mesial of A, A holds it; if B is distal of
			// A, B holds it. Non-adjacent teeth give null.
			if (tsc.GetMesialToothIdForTooth(toothNumberA).Equals(toothNumberB))
			{
				return tsc.Get(toothNumberA);
			}
			else if (tsc.GetDistalToothIdForTooth(toothNumberA).Equals(toothNumberB))
			{
				return tsc.Get(toothNumberB);
			}
			else
			{ 
				return null;
			}
		}

		// Gets the tooth control that contains the tuple of two provided tooth ids
		public static ToothControl GetToothControlForConnector(this ToothSelectionControl tsc, Tuple<int, int> cut)
		{
			return tsc.GetToothControlForConnector(cut.Item1, cut.Item2);
		}

		public static void ClearAllConnectorLocks(this ToothSelectionControl tsc)
		{
			// Each tooth's lock is cleared before the shared connector colour state is reset.
			foreach (ToothControl tc in tsc.GetToothControls())
			{
				tc.ClearConnectorLock();
			}
			tsc.SetConnectorColorLockedState(ConnectorControl.COLOR_LOCK_STATE);
		}

		public static List<int> AllTeethInJaw(bool upperJaw)
		{
			// Upper jaw is numbers up to and including 28, lower jaw is everything above, both
			// kept in extended-number order.
			return new List<int>(AllToothNumbersOrderedByExtended.Where(x => upperJaw ? x <= 28 : x > 28));
		}

		public static List<int> AllToothNumbersOrderedByExtended
		{
			get
			{
				// Rebuilt and re-sorted on every access.
				return Tooth.AllToothNumbers.OrderBy(id => Tooth.TOOTH_NUMBER_TO_EXTENDED(id)).ToList();
			}
		}

		public static List<Tuple<int, int>> AllConnectorsInJaw(bool upperJaw)
		{
			List<Tuple<int, int>> result = new List<Tuple<int, int>>();
			List<int> teethInTheMandible = AllTeethInJaw(upperJaw);
			// Consecutive teeth form connectors, so teeth a, b, c give (a,b) and (b,c); fewer than
			// two teeth gives an empty list.
			for (int i = 0; i < teethInTheMandible.Count - 1; i++)
				result.Add(Tuple.Create(teethInTheMandible[i], teethInTheMandible[i + 1]));
			return result;
		}

		public static List<int> GetClickedTeeth(this ToothSelectionControl tsc)
		{
			List<int> toothNumbers = new List<int>();
			// Checks every number in ToothSorter.AllToothNumbers and keeps only those whose
			// control is marked Clicked.
			foreach (int number in ToothSorter.AllToothNumbers)
			{
				ToothControl tc = tsc[number.ToString()];
				if (tc.Clicked)
				{
					toothNumbers.Add(number);
				}
			}
			return toothNumbers;
		}
	}
}
