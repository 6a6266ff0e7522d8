/*
 * Returns status colours for the UI. The four Color* methods return one hex string when the count
 * is above zero and another for zero or less. GetColor maps indexes 0 to 3 to fixed status colours
 * and falls back to a random colour for any other index.
 */
using System.Drawing;
using System;

namespace Belverel.Console.Web.Library
{
	public class ColorHelper
	{
		public static string ColorRunning(int count)
		{
			return count > 0 ? "#1c84c6" : "#499cd1";
		}

		public static string ColorOK(int count)
		{
			return count > 0 ? "#1ab394" : "#47c2a9"; 
		}

		public static string ColorError(int count)
		{
			return count > 0 ? "#ed5565" : "#f07683";
		}

		public static string ColorAbort(int count)
		{
			return count > 0 ? "#f8ac59" : "#f9bc7a"; 
		}

		/// <summary>
		/// A negative index, or one above 3, gets a new random colour on every call, so the same
		/// index can return different colours.
		/// </summary>
		public static Color GetColor(int i)
		{
			switch (i)
			{
				case 0:
					return SystemColors.Successful;
				case 1:
					return SystemColors.Running;
				case 2:
					return SystemColors.Aborted;
				case 3:
					return SystemColors.Failed;
				default:
					return RandomColor;
			}
		}

		public static class SystemColors
		{
			public static Color NotData { get { return Color.FromArgb(232, 237, 239); } }
			public static Color Successful { get { return Color.FromArgb(26, 154, 221); } }
			public static Color Running { get { return Color.FromArgb(145, 203, 44); } }
			public static Color Aborted { get { return Color.FromArgb(177, 184, 189); } }
			public static Color Failed { get { return Color.FromArgb(228, 83, 83); } }
		}

		private static readonly Random SharedRandom = new Random();

		public static Color RandomColor
		{
			get
			{
				var rand = SharedRandom;
				// Random is not thread-safe, so calls on the one shared instance are serialized.
				// Each upper bound of 256 is exclusive, so each channel ranges from 0 to 255.
				lock (rand)
				{
					return Color.FromArgb(rand.Next(0, 256), rand.Next(0, 256), rand.Next(0, 256));
				}
			}
		}
	}
}
