// Stand-in for LibNoise's Voronoi generator (LibNoise.Unity.Generator.Voronoi), small and real: space is split into unit
// cells (scaled by frequency), each holding one seed point jittered from a hash of the cell; a position takes the value of
// the cell whose seed is nearest, a hash-derived number in [-1, 1] times the displacement. So the value is constant
// within a Voronoi cell and differs between cells. Distance shading is not offered.
using System;

namespace LibNoise.Unity.Generator
{
	public class Voronoi
	{
		private const double Frequency = 1.0;
		private const double Displacement = 1.0;
		private const int Seed = 0;

		public double GetValue(double x, double y, double z)
		{
			x *= Frequency;
			y *= Frequency;
			z *= Frequency;
			int cx = (int)Math.Floor(x);
			int cy = (int)Math.Floor(y);
			int cz = (int)Math.Floor(z);
			double best = double.MaxValue;
			int bx = cx, by = cy, bz = cz;
			// A seed lies inside its own cell, so the nearest one is within two cells in each direction.
			for (int k = cz - 2; k <= cz + 2; k++)
			{
				for (int j = cy - 2; j <= cy + 2; j++)
				{
					for (int i = cx - 2; i <= cx + 2; i++)
					{
						double dx = i + Unit(i, j, k, Seed) - x;
						double dy = j + Unit(i, j, k, Seed + 1) - y;
						double dz = k + Unit(i, j, k, Seed + 2) - z;
						double d = dx * dx + dy * dy + dz * dz;
						if (d < best)
						{
							best = d;
							bx = i;
							by = j;
							bz = k;
						}
					}
				}
			}
			return Displacement * (Unit(bx, by, bz, Seed + 3) * 2.0 - 1.0);
		}

		// Hash of a cell to a number in [0, 1).
		private static double Unit(int x, int y, int z, int seed)
		{
			uint h = Mix(Mix(Mix((uint)seed ^ (uint)x) ^ (uint)y) ^ (uint)z);
			return (h & 0xFFFFFF) / 16777216.0;
		}

		private static uint Mix(uint h)
		{
			unchecked
			{
				h += 0x9e3779b9;
				h ^= h >> 16;
				h *= 0x7feb352d;
				h ^= h >> 15;
				h *= 0x846ca68b;
				h ^= h >> 16;
				return h;
			}
		}
	}
}
