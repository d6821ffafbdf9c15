/*
 * Builds two sorted knot lists, one for the horizontal axis and one for the vertical. Each is
 * paired index-for-index with a list of continuity flags and packed into a flat float array. Knots
 * enter through AddHorizontalKnot and AddVerticalKnot, which snap positions to a grid and drop any
 * knot within 32 of an existing one. Normalize then pads each axis toward a fixed knot count by
 * splitting the longest gaps through those same add methods. Stream writes a four-value header
 * followed by every knot repeated according to its continuity, and StreamSize gives the matching
 * array length.
 */
using System;
using System.Collections.Generic;

namespace WarpMapMaker2
{
	public class GeometryProfile
	{
		/// <summary>
		/// Horizontal knot positions, kept ascending by the insertion scan;
		/// knotsContinuityHorizontal holds the flag for the knot at the same index, so the two
		/// lists must always change together.
		/// </summary>
		public List<double> knotsPlaceHorizontal;
		public List<eContinuity> knotsContinuityHorizontal;
		/// <summary>
		/// Vertical counterpart of the horizontal pair above, with the same index pairing between
		/// position and continuity.
		/// </summary>
		public List<double> knotsPlaceVertical;
		public List<eContinuity> knotsContinuityVertical;
		public GeometryProfile()
		{
			knotsPlaceHorizontal = new List<double>();
			knotsContinuityHorizontal = new List<eContinuity>();
			knotsPlaceVertical = new List<double>();
			knotsContinuityVertical = new List<eContinuity>();
		}

		public void AddHorizontalKnot(double newKnotPlace,eContinuity continuity)
		{
			// Snaps to the nearest multiple of 4 using Math.Round's default round-half-to-even: 10
			// gives 2.5, rounds to 2 and becomes 8, while 14 gives 3.5, rounds to 4 and becomes
			// 16.
			newKnotPlace = Math.Round(newKnotPlace / 4.0) * 4.0;
			if (knotsPlaceHorizontal.Count != 0)
			{
				bool tooCloseKnotExist = false;
				for (int index = 0; index < knotsPlaceHorizontal.Count; index++)
				{
					// 64 / 2 is integer 32, so a knot at 100 blocks new knots from 68 to 132
					// inclusive; a blocked knot is dropped with no signal to the caller.
					if (Math.Abs(knotsPlaceHorizontal[index] - newKnotPlace) <= 64 / 2)
					{
						tooCloseKnotExist = true;
					}
				}

				if (!tooCloseKnotExist)
				{
					// Inserts just after the first knot that is not greater than the new value and
					// whose successor is greater, e.g. 300 into [0, 256, 512] lands at index 2. If
					// no such gap is found before the last index, the knot is appended at the end.
					for (int index = 0; index < knotsPlaceHorizontal.Count; index++)
					{
						if ((index < knotsPlaceHorizontal.Count - 1) && (knotsPlaceHorizontal[index] <= newKnotPlace) && (newKnotPlace < knotsPlaceHorizontal[index + 1]))
						{
							knotsPlaceHorizontal.Insert(index + 1, newKnotPlace);
							knotsContinuityHorizontal.Insert(index + 1, continuity);
							return;
						}
						else if (index == knotsPlaceHorizontal.Count - 1)
						{
							knotsPlaceHorizontal.Add(newKnotPlace);
							knotsContinuityHorizontal.Add(continuity);
							return;
						}
					}
				}
			}
			else
			{
				// The first knot is accepted as-is, with no spacing check.
				knotsPlaceHorizontal.Add(newKnotPlace);
				knotsContinuityHorizontal.Add(continuity);
			}
		}

		public void AddVerticalKnot(double newKnotPlace, eContinuity continuity)
		{
			// Same as the horizontal case but snapped to multiples of 8; the 32-unit spacing rule
			// is unchanged.
			newKnotPlace = Math.Round(newKnotPlace / 8.0) * 8.0;
			if (knotsPlaceVertical.Count != 0)
			{
				bool tooCloseKnotExist = false;
				for (int index = 0; index < knotsPlaceVertical.Count; index++)
				{
					if (Math.Abs(knotsPlaceVertical[index] - newKnotPlace) <= 64 / 2)
					{
						tooCloseKnotExist = true;
					}
				}

				if (!tooCloseKnotExist)
				{
					for (int index = 0; index < knotsPlaceVertical.Count; index++)
					{
						if ((index < knotsPlaceVertical.Count - 1) && (knotsPlaceVertical[index] <= newKnotPlace) && (newKnotPlace < knotsPlaceVertical[index + 1]))
						{
							knotsPlaceVertical.Insert(index + 1, newKnotPlace);
							knotsContinuityVertical.Insert(index + 1, continuity);
							return;
						}
						else if (index == knotsPlaceVertical.Count - 1)
						{
							knotsPlaceVertical.Add(newKnotPlace);
							knotsContinuityVertical.Add(continuity);
							return;
						}
					}
				}
			}
			else
			{
				knotsPlaceVertical.Add(newKnotPlace);
				knotsContinuityVertical.Add(continuity);
			}
		}

		/// <summary>
		/// Pads the horizontal axis toward 9 knots and the vertical toward 7. An axis with fewer
		/// than its target needs at least two knots: with one, the arrays are empty and addPH[IMAX]
		/// is out of range; with none, the array size is negative. The world argument is not read.
		/// </summary>
		public void Normalize(World world)
		{
			int segmentsH = knotsPlaceHorizontal.Count - 1;
			int segmentsHAdd = 9 - knotsPlaceHorizontal.Count;
			// Segment starts and lengths are copied before any insertion because AddHorizontalKnot
			// changes knotsPlaceHorizontal while the last loop runs.
			double[] NPH = new double[segmentsH];
			double[] dLPH = new double[segmentsH];
			int[] addPH = new int[segmentsH];
			for (int index = 0; index < segmentsH; index++)
			{
				NPH[index] = knotsPlaceHorizontal[index];
				dLPH[index] = (knotsPlaceHorizontal[index + 1] - knotsPlaceHorizontal[index]);
				addPH[index] = 1;
			}
			// Greedy split: each extra knot goes to the segment with the largest current piece
			// length, ties going to the lower index. For knots 0, 512, 1024 the six extras
			// alternate and end as 4 pieces per segment, adding 128, 256, 384, 640, 768 and 896.
			// With 9 or more knots the count is zero or negative and nothing is added.
			for (int n = 0; n < segmentsHAdd; n++)
			{
				double MAX = 0;
				int IMAX = 0;
				for (int index = 0; index < segmentsH; index++)
				{
					double a = dLPH[index] / addPH[index];
					if (a > MAX)
					{
						MAX = a;
						IMAX = index;
					}
				}
				addPH[IMAX]++;
			}
			for (int index = 0; index < segmentsH; index++)
			{
				for (int n = 0; n < addPH[index] - 1; n++)
				{
					// Inserted knots still pass through snapping and the 32-unit spacing check, so
					// short segments can end with fewer knots than the target.
					AddHorizontalKnot(NPH[index] + (dLPH[index] * (n + 1) / addPH[index]), eContinuity.MaximumContinuity);
				}
			}

			int segmentsV = knotsPlaceVertical.Count - 1;
			int segmentsVAdd = 7 - knotsPlaceVertical.Count;
			double[] NPV = new double[segmentsV];
			double[] dLPV = new double[segmentsV];
			int[] addPV = new int[segmentsV];
			for (int index = 0; index < segmentsV; index++)
			{
				NPV[index] = knotsPlaceVertical[index];
				dLPV[index] = (knotsPlaceVertical[index + 1] - knotsPlaceVertical[index]);
				addPV[index] = 1;
			}
			for (int n = 0; n < segmentsVAdd; n++)
			{
				double MAX = 0;
				int IMAX = 0;
				for (int index = 0; index < segmentsV; index++)
				{
					double a = dLPV[index] / addPV[index];
					if (a > MAX)
					{
						MAX = a;
						IMAX = index;
					}
				}
				addPV[IMAX]++;
			}
			for (int index = 0; index < segmentsV; index++)
			{
				for (int n = 0; n < addPV[index] - 1; n++)
				{
					AddVerticalKnot(NPV[index] + (dLPV[index] * (n + 1) / addPV[index]), eContinuity.MaximumContinuity);
				}
			}
		}

		/// <summary>
		/// One stream slot per knot for maximum continuity, two for intermediate, three for
		/// position-only and four for none. A flag outside these four cases adds nothing, matching
		/// Stream, which writes nothing for it.
		/// </summary>
		public int StreamSizeHorizontal()
		{
			int sizeH = 0;
			for (int index = 0; index < knotsPlaceHorizontal.Count; index++)
			{
				switch (knotsContinuityHorizontal[index])
				{
					case eContinuity.MaximumContinuity:
						sizeH += 1;
						break;
					case eContinuity.IntermediateContinuity:
						sizeH += 2;
						break;
					case eContinuity.PositionOnlyContinuity:
						sizeH += 3;
						break;
					case eContinuity.NoContinuity:
						sizeH += 4;
						break;
				}
			}
			return  sizeH;
		}

		public int StreamSizeVertical()
		{
			int sizeV = 0;
			for (int index = 0; index < knotsPlaceVertical.Count; index++)
			{
				switch (knotsContinuityVertical[index])
				{
					case eContinuity.MaximumContinuity:
						sizeV += 1;
						break;
					case eContinuity.IntermediateContinuity:
						sizeV += 2;
						break;
					case eContinuity.PositionOnlyContinuity:
						sizeV += 3;
						break;
					case eContinuity.NoContinuity:
						sizeV += 4;
						break;
				}
			}
			return sizeV;
		}

		public int StreamSize()
		{
			int sizeH = StreamSizeHorizontal();
			int sizeV = StreamSizeVertical();
			// The 4 accounts for the header written at the start of Stream.
			return 4 + sizeH + sizeV;
		}

		public float[] Stream()
		{
			int streamSize = StreamSize();
			int sizeH = StreamSizeHorizontal();
			int sizeV = StreamSizeVertical();
			float[] geometryStream = new float[streamSize];
			// Header: two fixed 3s, then the horizontal and vertical slot counts, which tell a
			// reader where the horizontal section ends.
			geometryStream[0] = 3;
			geometryStream[1] = 3;
			geometryStream[2] = sizeH;
			geometryStream[3] = sizeV;
			int index2 = 4;
			// Each knot is written as many times as its slot count; for horizontal knots [0
			// maximum, 512 none] the section reads 0, 512, 512, 512, 512 and sizeH is 5.
			for (int index = 0; index < knotsPlaceHorizontal.Count; index++)
			{
				switch (knotsContinuityHorizontal[index])
				{
					case eContinuity.MaximumContinuity:
						geometryStream[index2] = (float)knotsPlaceHorizontal[index];
						index2++;
						break;
					case eContinuity.IntermediateContinuity:
						geometryStream[index2] = (float)knotsPlaceHorizontal[index];
						index2++;
						geometryStream[index2] = (float)knotsPlaceHorizontal[index];
						index2++;
						break;
					case eContinuity.PositionOnlyContinuity:
						geometryStream[index2] = (float)knotsPlaceHorizontal[index];
						index2++;
						geometryStream[index2] = (float)knotsPlaceHorizontal[index];
						index2++;
						geometryStream[index2] = (float)knotsPlaceHorizontal[index];
						index2++;
						break;
					case eContinuity.NoContinuity:
						geometryStream[index2] = (float)knotsPlaceHorizontal[index];
						index2++;
						geometryStream[index2] = (float)knotsPlaceHorizontal[index];
						index2++;
						geometryStream[index2] = (float)knotsPlaceHorizontal[index];
						index2++;
						geometryStream[index2] = (float)knotsPlaceHorizontal[index];
						index2++;
						break;
				}
			}

			// Vertical knots follow straight after the horizontal ones, with index2 carrying on
			// from where that section ended.
			for (int index = 0; index < knotsPlaceVertical.Count; index++)
			{
				switch (knotsContinuityVertical[index])
				{
					case eContinuity.MaximumContinuity:
						geometryStream[index2] = (float)knotsPlaceVertical[index];
						index2++;
						break;
					case eContinuity.IntermediateContinuity:
						geometryStream[index2] = (float)knotsPlaceVertical[index];
						index2++;
						geometryStream[index2] = (float)knotsPlaceVertical[index];
						index2++;
						break;
					case eContinuity.PositionOnlyContinuity:
						geometryStream[index2] = (float)knotsPlaceVertical[index];
						index2++;
						geometryStream[index2] = (float)knotsPlaceVertical[index];
						index2++;
						geometryStream[index2] = (float)knotsPlaceVertical[index];
						index2++;
						break;
					case eContinuity.NoContinuity:
						geometryStream[index2] = (float)knotsPlaceVertical[index];
						index2++;
						geometryStream[index2] = (float)knotsPlaceVertical[index];
						index2++;
						geometryStream[index2] = (float)knotsPlaceVertical[index];
						index2++;
						geometryStream[index2] = (float)knotsPlaceVertical[index];
						index2++;
						break;
				}
			}
			return geometryStream;

		}
	}
}
