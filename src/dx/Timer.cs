/*
 * A high-resolution timer over the Windows performance counter. Init must read the counter
 * frequency once before Mult is used. Each instance measures ticks since its last Reset, and Mult
 * converts them to seconds averaged over the last 12 samples, shared by all instances.
 */
using System;

using System.Collections;
using System.Runtime.InteropServices;

namespace dx
{
	/// <summary>
	/// Summary description for Timer.
	/// </summary>
	public class Timer
	{
		[DllImport("Kernel32.dll")]
		private static extern bool QueryPerformanceCounter(out long count);

		[DllImport("Kernel32.dll")]
		private static extern bool QueryPerformanceFrequency(out long count);

		static private double freq = 0;

		private double start = 0;

		static private ArrayList smoothed = new ArrayList(12);
		static float total = 0;
		static int index = 0;

		public Timer()
		{
			Reset();
		}

		public void Reset()
		{
			long st;
			QueryPerformanceCounter(out st);
			start = st;
		}

		static public void Init()
		{
			long frequency;

			QueryPerformanceFrequency(out frequency);
			freq = frequency;
		}

		static public void ResetSmoothing()
		{
			smoothed.Clear();
			total = 0;
			index = 0;
		}


		public double Time()
		{
			long now;

			QueryPerformanceCounter(out now);
			return now - start;
		}

		public float Mult()
		{
			float m = (float) (Time() / freq);

			total += m;

			// The first 12 calls fill the list; after that, index cycles through it, swapping the
			// new value for the oldest. The running total adds the new value and subtracts the
			// replaced one, so total divided by count is the mean.
			if(smoothed.Count<12)
			{
				smoothed.Add(m);
			}
			else
			{
				total -= ((float)smoothed[index]);
				smoothed[index] = m;
				index ++;
				index %= 12;
			}
			// Mult does not reset start, so callers must call Reset between samples to get
			// per-frame durations.
			return total / smoothed.Count;
		}

	}
}
