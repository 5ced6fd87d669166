using System;
using System.Linq;
using App.Lab.PowerSystems;
using DorvaTix.Lab.PowerSystems;
using Workbench.Lab;
using Xunit;

namespace Relayer.Tests
{
	public class AnalyzerTests
	{
		const double W = 2 * Math.PI * 60;

		/// <summary>Sample times in µs at the given rate, for the given number of seconds.</summary>
		static int[] Times(int rate, double seconds)
		{
			return Enumerable.Range(0, (int)(rate * seconds)).Select(n => (int)Math.Round(n * 1e6 / rate)).ToArray();
		}

		/// <summary>A cosine of the given RMS and angle (degrees) at each time, 60 Hz unless given.</summary>
		static double[] Wave(int[] time, double rms, double degrees, double hertz = 60)
		{
			return time.Select(t => rms * Math.Sqrt(2) * Math.Cos(W * hertz / 60 * t * 1e-6 + degrees * Math.PI / 180)).ToArray();
		}

		static string[] Messages(DataAnalyzer analyzer)
		{
			return analyzer.Events.Cast<AnalysisEvent>().Select(e => e.Message).ToArray();
		}

		[Fact]
		public void PhasorExtractorGivesRmsAndAngleAfterOnePeriod()
		{
			// 6000 Hz is exactly 100 samples a period.
			var extractor = new PhasorExtractor(60, 6000);
			int[] time = Times(6000, 1.0 / 60);
			double[] x = Wave(time, 10, 30);
			for (int n = 0; n < time.Length; n++)
				extractor.AnalyzeLive(time[n], x[n]);
			Assert.Equal(10, extractor.LastRms, 4);
			Assert.Equal(Math.PI / 6, extractor.LastAngle, 4);
		}

		[Fact]
		public void OfflinePhasorExtractorOutputsRmsAndPhaseSeries()
		{
			var extractor = new OfflinePhasorExtractor { SamplingFrequency = 6000 };
			int[] time = Times(6000, 2.0 / 60);
			extractor.Analyze(time, Wave(time, 5, -45));
			var output = extractor.GetOutput();
			int last = time.Length - 1;
			Assert.Equal(new[] { "Real_", "Imag_", "RMS_", "Phase_" }, extractor.GetOutputNames());
			// 5 A at -45° is 3.536 - 3.536j, the sign of the phase.
			Assert.Equal(-5 * Math.Sqrt(0.5), ((double[])output[1])[last], 4);
			Assert.Equal(5, ((double[])output[2])[last], 4);
			Assert.Equal(-Math.PI / 4, ((double[])output[3])[last], 4);
		}

		[Fact]
		public void DirectionalRelayClosesWhenVoltageLeadsCurrent()
		{
			var relay = new DirectionalRelay();
			int[] time = Times(50000, 0.05);
			relay.Analyze(time, Wave(time, 100, 30), Wave(time, 5, 0));
			int[] leading = (int[])relay.GetOutput()[0];
			Assert.Equal(1, leading[time.Length - 1]);
			Assert.Contains("Voltage is leading the current. Directional contact has closed.", Messages(relay));
			Assert.DoesNotContain(Messages(relay), m => m.Contains("opened"));
		}

		[Fact]
		public void DiskOvercurrentOfflineRelayTripsAfterTheDiskTravelTime()
		{
			// 600 A primary on a 150:5 CT is 20 A secondary: the disk accelerates at
			// (20² · 1e-5 − 1e-3) / 1e-4 = 30 rad/s² and covers 2° = 0.0349 rad in √(2·0.0349/30) = 48.2 ms.
			var relay = new DiskOvercurrentOfflineRelay();
			int[] time = Times(10000, 0.1);
			relay.Analyze(time, time.Select(t => 600.0).ToArray());
			var closed = relay.Events.Cast<AnalysisEvent>().First(e => e.Message == "The contact has closed.");
			Assert.InRange(closed.Time, 48000, 48500);
			Assert.Equal(2f, ((float[])relay.GetOutput()[0])[time.Length - 1]);
		}

		[Fact]
		public void DiskOvercurrentRelayTripsOnTheExtractedRms()
		{
			var relay = new DiskOvercurrentRelay();
			int[] time = Times(50000, 0.1);
			relay.Analyze(time, Wave(time, 600, 0));
			var closed = relay.Events.Cast<AnalysisEvent>().First(e => e.Message == "The overcurrent contact has closed.");
			// The RMS ramps up over the first cycle, so the trip comes after 48.2 ms but within one cycle more.
			Assert.InRange(closed.Time, 48200, 48200 + 16667);
		}

		[Fact]
		public void DiskOvercurrent3PhaseRelayTripsOnlyTheFaultedPhase()
		{
			var relay = new DiskOvercurrent3PhaseRelay();
			int[] time = Times(50000, 0.1);
			double[] v = Wave(time, 69000 / Math.Sqrt(3), 0);
			relay.Analyze(time, v, v, v, Wave(time, 600, -60), Wave(time, 50, 180), Wave(time, 50, 60));
			var trips = relay.Events.Cast<AnalysisEvent>().Where(e => e.Message == "The overcurrent contact has closed.").ToArray();
			Assert.NotEmpty(trips);
			Assert.All(trips, e => Assert.Equal("A", e.Phase));
		}

		static Distance3PhaseRelay ZoneCentreFault(int[] time, float hertz)
		{
			// Taps 1:1, so the measured impedance is V/I = 47.38/10 at 82.73° = 0.6 + 4.7j, the
			// centre of the default zone 1 circle; a balanced fault shows it on every loop.
			var relay = new Distance3PhaseRelay { CTPrimaryTap = 5, PTPrimaryTap = 115, Frequency = hertz };
			double z = Math.Sqrt(0.6 * 0.6 + 4.7 * 4.7), phi = Math.Atan2(4.7, 0.6) * 180 / Math.PI;
			relay.Analyze(time,
				Wave(time, 10 * z, 0, hertz), Wave(time, 10 * z, -120, hertz), Wave(time, 10 * z, 120, hertz),
				Wave(time, 10, -phi, hertz), Wave(time, 10, -120 - phi, hertz), Wave(time, 10, 120 - phi, hertz));
			return relay;
		}

		[Fact]
		public void Distance3PhaseRelayTripsInZoneOneForAFaultAtTheZoneCentre()
		{
			int[] time = Times(50000, 0.1);
			var relay = ZoneCentreFault(time, 60);
			var trip = relay.Events.Cast<AnalysisEvent>().Single(e => e.Message.StartsWith("Zone 1 ground"));
			// Zone 1 waits one cycle, 1e6 / 60 µs.
			Assert.InRange(trip.Time, 16666, 16666 + 16667);
			// At 50 Hz the cycle is 20 ms.
			var trip50 = ZoneCentreFault(time, 50).Events.Cast<AnalysisEvent>().Single(e => e.Message.StartsWith("Zone 1 ground"));
			Assert.InRange(trip50.Time, 20000, 20000 + 20000);
			Assert.Single(relay.Events.Cast<AnalysisEvent>(), e => e.Message.StartsWith("Zone 1 line"));
			var output = relay.GetOutput();
			int last = time.Length - 1;
			Assert.Equal(0.6, ((float[])output[0])[last], 2);
			Assert.Equal(4.7, ((float[])output[1])[last], 2);
			Assert.True(((int[])output[4])[last] > 16666);
		}

		[Fact]
		public void Distance3PhaseRelayStaysQuietForALoadOutsideTheZones()
		{
			var relay = new Distance3PhaseRelay { CTPrimaryTap = 5, PTPrimaryTap = 115 };
			int[] time = Times(50000, 0.1);
			// 100 Ω resistive load on every phase.
			relay.Analyze(time,
				Wave(time, 1000, 0), Wave(time, 1000, -120), Wave(time, 1000, 120),
				Wave(time, 10, 0), Wave(time, 10, -120), Wave(time, 10, 120));
			Assert.DoesNotContain(Messages(relay), m => m.Contains("tripped"));
			Assert.Equal(0, ((int[])relay.GetOutput()[6])[time.Length - 1]);
		}

		[Fact]
		public void RelayTapsMustBePositive()
		{
			var relay = new DirectionalRelay();
			Assert.Throws<ArgumentOutOfRangeException>(() => relay.CTPrimaryTap = 0);
			Assert.Throws<ArgumentOutOfRangeException>(() => relay.PTSecondaryTap = -1);
		}

		[Fact]
		public void AnalyzersRejectArraysOfDifferentLengths()
		{
			int[] time = Times(50000, 0.01);
			var e = Assert.Throws<ArraySizeMismatchException>(() => new DirectionalRelay().Analyze(time, new double[time.Length], new double[3]));
			Assert.Equal("array1", e.ParamName);
			Assert.Throws<ArgumentNullException>(() => new DiskOvercurrentOfflineRelay().Analyze(time, null));
		}
	}
}
