/*
 * Checks SmartClass.GetCellInfo by writing the tower values into celltower.txt and calling it.
 * Each call must reflect the file as it is at that moment. A missing, empty or short file must
 * give null quickly rather than block. Both tests share one file and delete it when they finish.
 */
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace Smart.Tests
{
	/// <summary>
	/// Runs SmartClass against the stand-in radio layer, which serves the tower written in
	/// celltower.txt in the current directory.
	/// </summary>
	public class SmartClassTests
	{
		const string TowerFile = "celltower.txt";

		[Fact]
		public void GetCellInfoGivesTheTowerAsItIsAtEachCall ()
		{
			string[] first = { "234", "15", "1234", "40987", "501", "62", "33", "34", "35", "6", "7", "8", "2", "9", "40988", "502", "4000000000" };
			// Every value differs from the first tower and is written newline-separated, so this
			// passes only if no earlier result is reused and any whitespace separates fields.
			string[] second = { "310", "260", "7001", "91001", "17", "128", "40", "41", "42", "1", "3", "5", "4", "12", "91002", "18", "0" };

			File.WriteAllText (TowerFile, string.Join (" ", first));
			Assert.Equal (first, NativeOrder (SmartClass.GetCellInfo ()));

			File.WriteAllText (TowerFile, string.Join ("\n", second));
			Assert.Equal (second, NativeOrder (SmartClass.GetCellInfo ()));
			File.Delete (TowerFile);
		}

		[Fact]
		public async Task GetCellInfoGivesNullAtOnceWithNoRadioOrNoTower ()
		{
			// No file covers the case where no radio answers.
			File.Delete (TowerFile);
			await AssertNullAtOnce ();

			// An empty file makes the request fail; a short one gives an error result.
			File.WriteAllText (TowerFile, "");
			await AssertNullAtOnce ();
			File.WriteAllText (TowerFile, "234 15");
			await AssertNullAtOnce ();
			File.Delete (TowerFile);
		}

		static async Task AssertNullAtOnce ()
		{
			Task<SmartClass.CellInfo> call = Task.Run (SmartClass.GetCellInfo);
			// WhenAny yields whichever task ends first, so Same fails if the five-second delay
			// wins.
			Assert.Same (call, await Task.WhenAny (call, Task.Delay (5000)));
			Assert.Null (await call);
		}

		static string[] NativeOrder (SmartClass.CellInfo tower)
		{
			// Lists fields in the same order as the written arrays, so Assert.Equal can compare
			// them position by position.
			return new[] { tower.MCC, tower.MNC, tower.LAC, tower.CELLID, tower.BTS_ID, tower.BCCH, tower.RXLEVEL, tower.RXLEVEL_FULL, tower.RXLEVEL_SUB, tower.RX_QUAL, tower.RX_QUAL_FULL, tower.RX_QUAL_SUB, tower.IDLE_TIMESLOT, tower.TIMING_ADVANCE, tower.GPRS_CELLID, tower.GPRS_BTSID, tower.NUM_BCCH };
		}
	}
}
