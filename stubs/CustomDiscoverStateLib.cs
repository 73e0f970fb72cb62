// Stand-in for CustomDiscoverStateLib, which adds discover-graphic states to REPO: each new state
// is a value unlike the game's and earlier ones, and keeps its colours.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CustomDiscoverStateLib
{
	public static class CustomDiscoverState
	{
		public static Dictionary<ValuableDiscoverGraphic.State, (Color middle, Color corner)> graphics = new Dictionary<ValuableDiscoverGraphic.State, (Color, Color)>();
		static int next = Enum.GetValues<ValuableDiscoverGraphic.State>().Cast<int>().Max() + 1;

		public static ValuableDiscoverGraphic.State AddNewDiscoverGraphic(Color middle, Color corner)
		{
			var state = (ValuableDiscoverGraphic.State)next++;
			graphics[state] = (middle, corner);
			return state;
		}
	}
}
