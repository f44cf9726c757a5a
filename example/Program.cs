/*
 * Fetches the current cell once and prints every CellInfo property by reflection, or a notice on
 * null.
 */
using System;
using Smart;

namespace Example
{
	class Program
	{
		static void Main ()
		{
			SmartClass.CellInfo tower = SmartClass.GetCellInfo ();
			if (tower == null)
			{
				Console.WriteLine ("No radio answered.");
				return;
			}
			foreach (var property in typeof (SmartClass.CellInfo).GetProperties ())
			{
				Console.WriteLine (property.Name + " = " + property.GetValue (tower));
			}
		}
	}
}
