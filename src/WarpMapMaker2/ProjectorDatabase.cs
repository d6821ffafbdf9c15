/*
 * Keeps a fixed table of projector and lens rows, each with a geometric type, a resolution, a lens
 * type code, wide and tele viewing angles computed from throw rates, offsets and a display name.
 * ConvertQueryToDatabaseID turns a query into an index into that table. It first rewrites the
 * geometric and lens type into the table's own coding, then scans for an exact row, then falls
 * back to a default lens at the same resolution, and finally to a fixed row index per geometric
 * type. Callers read Database[index], so row order is part of the contract.
 */
using System;
using System.Windows;

namespace WarpMapMaker2
{
    public class ProjectorDatabase
    {
        /// <summary>
        /// Returns 2 * atan(0.5 / throwRate) passed through Common.RadianToDegree. Example: a throw
        /// rate of 1.0 gives 2 * 0.4636 = 0.9273 radians. A larger throw rate gives a narrower
        /// angle, which is why each row's wide value comes from its smaller throw rate. It is
        /// static so the Database field initializer can call it.
        /// </summary>
        static double TrToFov(double throwRate)
        {
            // Throw rate is distance divided by image width, so use a unit width.
            const double width = 1.0;
            double distance = throwRate;

            return Common.RadianToDegree(Math.Atan2(width / 2, distance) * 2);
        }

        /// <summary>
        /// Always returns an index of 0 or more, never -1: an exact match if one exists, else a
        /// default row. The result is a position in Database, so inserting rows before existing
        /// ones changes what a given query returns.
        /// </summary>
        public int ConvertQueryToDatabaseID(int geometricType, int horizontalResolution, int verticalResolution, int lensType, int warpmapVersion)
        {

            // resultA holds the exact lens match and resultB the row with the same type and
            // resolution but lens type baseTypeB; -1 means not found.
            int resultA = -1;
            int resultB = -1;

            // baseTypeA is used as a row index, not a lens type: row 2 is geometric type 0,
            // 1024x768, lens type 3.
            const int baseTypeA = 2;
            // This is the lens type for the resultB search; the remapping below sets it to 1, 2 or
            // 3.
            int baseTypeB = 3;

            // These are fixed row indices for the last fallback, picked by the final
            // geometricType. Counting rows, 33 is type 1, 1024x768, lens type 2; 58 is type 2,
            // 1024x768, lens type 3; 88 and 91 are the 1024x768 rows of types 3 and 4.
            const int baseFocalTypeA = 33;

            const int baseFocalTypeBp = 58;

            const int baseFocalTypeB = 88;

            const int baseFocalTypeD = 91;

            // Invalid value of geometric distortion
            if (geometricType == -1) geometricType = 0;

            // Query type 1 is split by lens. Lens 0 becomes table type 4 when warpmapVersion is 3,
            // and type 3 otherwise, both with lens type 1 and baseTypeB 1. Other lenses stay type
            // 1 with fallback lens 2, except codes 16 and up, which move to type 2 with 16
            // subtracted. Example: (1, 1920, 1080, 18) searches type 2, 1920x1080, lens type 2.
            if (geometricType == 1)
            {
                if (lensType == 0)
                {
                    baseTypeB = 1;

                    // WarpMap ver.3
                    if (warpmapVersion == 3)
                    {
                        geometricType = 4;
                        lensType = 1;
                    }
                    else
                    {
                        geometricType = 3;
                        lensType = 1;
                    }
                }
                else
                {
                    baseTypeB = 2;
                    // Special lens
                    if (lensType >= 16) { baseTypeB = 3; geometricType = 2; lensType -= 16; }
                }
            }
            else if (geometricType == 2 || geometricType == 3)
            {
                // Query types 2 and 3 both become table type 2 with 16 subtracted from the lens
                // code, so a code below 16 goes negative, matches no row and falls to the lens-3
                // row. Table types 3 and 4 are reached only through query type 1 with lens 0.
                baseTypeB = 3;
                geometricType = 2;
                lensType -= 16;
            }

            // Each match overwrites the previous one, so if several rows match, the later row
            // wins.
            for (int i = 0; i < Database.Length; i++)
            {
                if (Database[i].GeometricType == geometricType && Database[i].HorizontalResolution == horizontalResolution && Database[i].VerticalResolution == verticalResolution && Database[i].LensType == lensType)
                    resultA = i;

                if (Database[i].GeometricType == geometricType && Database[i].HorizontalResolution == horizontalResolution && Database[i].VerticalResolution == verticalResolution && Database[i].LensType == baseTypeB)
                    resultB = i;
            }

            // With no exact lens match, the row with the same type and resolution and lens type
            // baseTypeB is used. Example: (0, 1024, 768, 9) has no lens 9 and returns row 2.
            if (resultA == -1)
                resultA = resultB;

            // The resolution is absent for this type, so the fixed row for the final geometricType
            // is used; type 0 and any unlisted type get row 2. Example: (0, 800, 600, 1) returns
            // 2.
            if (resultA == -1)
            {
                if (geometricType == 1) resultA = baseFocalTypeA;
                else if (geometricType == 2) resultA = baseFocalTypeBp;
                else if (geometricType == 3) resultA = baseFocalTypeB;
                else if (geometricType == 4) resultA = baseFocalTypeD;

                else resultA = baseTypeA;
            }

            return resultA;
        }

        /// <summary>
        /// This is an instance field, so each ProjectorDatabase builds its own array and computes
        /// every angle when constructed; it is public and writable. The fixed fallback indices
        /// count positions, so inserting a row anywhere but the end shifts what they point to; the
        /// four type-1 lens type 7 rows sit after type 4 and leave them unchanged. Type 2 rows
        /// repeat the type 0 values, and rows with equal wide and tele throw rates give one fixed
        /// angle.
        /// </summary>
        public ProjectorDefinition[] Database = {
            /*	GeometricType	HorizontalResolution	VerticalResolution	LensType	FoVWide	FoVTele	Horizontal Offset	Vertical Offset	Name	*/
            /*	int type		int						int					int			double	double	double				double			string	*/

            // DD1X
            new ProjectorDefinition(0,	1024,	768,	 1, TrToFov(0.783746),	TrToFov(0.984741),	0,		0,		"DD1X Ultra Short throw Lens (ULS-901)"	),
            new ProjectorDefinition(0,	1024,	768,	 2, TrToFov(1.181143),	TrToFov(1.779388),	0,		0,		"DD1X Short throw Lens (SL-902)"	),
            new ProjectorDefinition(0,	1024,	768,	 3, TrToFov(1.671934),	TrToFov(2.524949),	0,		0,		"DD1X Standard Lens (SD-903X)"	),
            new ProjectorDefinition(0,	1024,	768,	 4, TrToFov(1.671934),	TrToFov(2.524949),	0,		0,		"DD1X Standard Lens (SD-903W)"	),
            new ProjectorDefinition(0,	1024,	768,	 5, TrToFov(2.453489),	TrToFov(3.775493),	0,		0,		"DD1X Middle throw Lens (ML-904)"	),
            new ProjectorDefinition(0,	1024,	768,	 6, TrToFov(3.593397),	TrToFov(5.836480),   0,		0,		"DD1X Long throw Lens (LL-905)"	),
            new ProjectorDefinition(0,	1024,	768,	 7, TrToFov(5.730163),	TrToFov(9.111151),   0,		0,		"DD1X Ultra Long throw Lens (UL-906)"	),
            new ProjectorDefinition(0,	1024,	768,	 8, TrToFov(0.393936),	TrToFov(0.393936),   0,		1.577,	"DD1X ??? Lens (FL-900)"	),


            // DD1WX
            new ProjectorDefinition(0,	1280,	800,	 1, TrToFov(0.796180),	TrToFov(0.997918),		0,		0,		"DD1WX Ultra Short throw Lens (ULS-901)"	),
            new ProjectorDefinition(0,	1280,	800,	 2, TrToFov(1.200460),	TrToFov(1.806431),   0,		0,		"DD1WX Short throw Lens (SL-902)"	),
            new ProjectorDefinition(0,	1280,	800,	 3, TrToFov(1.699105),	TrToFov(2.561756),   0,		0,		"DD1WX Standard Lens (SD-903X)"	),
            new ProjectorDefinition(0,	1280,	800,	 4, TrToFov(1.699105),	TrToFov(2.561756),   0,		0,		"DD1WX Standard Lens (SD-903W)"	),
            new ProjectorDefinition(0,	1280,	800,	 5, TrToFov(2.499069),	TrToFov(3.830329),   0,		0,		"DD1WX Middle throw Lens (ML-904)"	),
            new ProjectorDefinition(0,	1280,	800,	 6, TrToFov(3.651790),	TrToFov(5.922833),   0,		0,		"DD1WX Long throw Lens (LL-905)"	),
            new ProjectorDefinition(0,	1280,	800,	 7, TrToFov(5.806706),	TrToFov(9.227557),   0,		0,		"DD1WX Ultra Long throw Lens (UL-906)"	),
            new ProjectorDefinition(0,	1280,	800,	 8, TrToFov(0.393936),	TrToFov(0.393936),   0,		1.405,	"DD1WX ??? Lens (FL-900)"	),



            // DD1WUX
            new ProjectorDefinition(0,	1920,	1200,	 1, TrToFov(0.760926),	TrToFov(0.953083),   0,		0,		"DD1WUX Ultra Short throw Lens (ULS-901)"	),
            new ProjectorDefinition(0,	1920,	1200,	 2, TrToFov(1.141091),	TrToFov(1.718478),   0,		0,		"DD1WUX Short throw Lens (SL-902)"	),
            new ProjectorDefinition(0,	1920,	1200,	 3, TrToFov(1.615025),	TrToFov(2.437502),   0,		0,		"DD1WUX Standard Lens (SD-903X)"	),
            new ProjectorDefinition(0,	1920,	1200,	 4, TrToFov(1.615025),	TrToFov(2.437502),   0,		0,		"DD1WUX Standard Lens (SD-903W)"	),
            new ProjectorDefinition(0,	1920,	1200,	 5, TrToFov(2.373121),	TrToFov(3.644769),   0,		0,		"DD1WUX Middle throw Lens (ML-904)"	),
            new ProjectorDefinition(0,	1920,	1200,	 6, TrToFov(3.470802),	TrToFov(5.634705),   0,		0,		"DD1WUX Long throw Lens (LL-905)"	),
            new ProjectorDefinition(0,	1920,	1200,	 7, TrToFov(5.529550),	TrToFov(8.790477),   0,		0,		"DD1WUX Ultra Long throw Lens (UL-906)"	),
            new ProjectorDefinition(0,	1920,	1200,	 8, TrToFov(0.393936),	TrToFov(0.393936),   0,		1.405,	"DD1WUX ??? Lens (FL-900)"	),


            // DD1HD
            new ProjectorDefinition(0,	1920,	1080,	 1, TrToFov(0.761447),	TrToFov(0.953414),   0,		0,		"DD1HD Ultra Short throw Lens (ULS-901)"	),
            new ProjectorDefinition(0,	1920,	1080,	 2, TrToFov(1.142347),	TrToFov(1.719725),   0,		0,		"DD1HD Short throw Lens (SL-902)"	),
            new ProjectorDefinition(0,	1920,	1080,	 3, TrToFov(1.616536),	TrToFov(2.438408),   0,		0,		"DD1HD Standard Lens (SD-903X)"	),
            new ProjectorDefinition(0,	1920,	1080,	 4, TrToFov(1.616536),	TrToFov(2.438408),   0,		0,		"DD1HD Standard Lens (SD-903W)"	),
            new ProjectorDefinition(0,	1920,	1080,	 5, TrToFov(2.378646),	TrToFov(3.646221),   0,		0,		"DD1HD Middle throw Lens (ML-904)"	),
            new ProjectorDefinition(0,	1920,	1080,	 6, TrToFov(3.474283),	TrToFov(5.637288),   0,		0,		"DD1HD Long throw Lens (LL-905)"	),
            new ProjectorDefinition(0,	1920,	1080,	 7, TrToFov(5.529105),	TrToFov(8.787824),   0,		0,		"DD1HD Ultra Long throw Lens (UL-906)"	),
            new ProjectorDefinition(0,	1920,	1080,	 8, TrToFov(0.393936),	TrToFov(0.393936),   0,		1.327,	"DD1HD ??? Lens (FL-900)"	),


            // D2X
            new ProjectorDefinition(1,	1024,	768,	 1, TrToFov(1.182608),	TrToFov(1.795230),   0,		0,		"D2X Short throw Lens (SL-712)"	),
            new ProjectorDefinition(1,	1024,	768,	 2, TrToFov(1.731890),	TrToFov(2.960997),   0,		0,		"D2X Middle throw Lens (ML-713)"	),
            new ProjectorDefinition(1,	1024,	768,	 3, TrToFov(2.856077),	TrToFov(4.884494),   0,		0,		"D2X Long throw Lens (LL-704)"	),
            new ProjectorDefinition(1,	1024,	768,	 4, TrToFov(4.881795),	TrToFov(8.328907),   0,		0,		"D2X Ultra Long throw Lens (UL-705)"	),
            new ProjectorDefinition(1,	1024,	768,	 5, TrToFov(0.798936),	TrToFov(0.798936),   0,		0,		"D2X ??? Lens (FL-701)"	),
            new ProjectorDefinition(1,	1024,	768,	 6, TrToFov(0.392382),	TrToFov(0.392382),   0,		1.554,	"D2X ??? Lens (FL-710)"	),


            // D2WX
            new ProjectorDefinition(1,	1280,	800,	 1, TrToFov(1.174054),	TrToFov(1.781807),   0,		0,		"D2WX Short throw Lens (SL-712)"	),
            new ProjectorDefinition(1,	1280,	800,	 2, TrToFov(1.719081),	TrToFov(2.938473),   0,		0,		"D2WX Middle throw Lens (ML-713)"	),
            new ProjectorDefinition(1,	1280,	800,	 3, TrToFov(2.835305),	TrToFov(4.849193),   0,		0,		"D2WX Long throw Lens (LL-704)"	),
            new ProjectorDefinition(1,	1280,	800,	 4, TrToFov(4.839097),	TrToFov(8.259673),   0,		0,		"D2WX Ultra Long throw Lens (UL-705)"	),
            new ProjectorDefinition(1,	1280,	800,	 5, TrToFov(0.793557),	TrToFov(0.793557),   0,		0,		"D2WX ??? Lens (FL-701)"	),
            new ProjectorDefinition(1,	1280,	800,	 6, TrToFov(0.380380),	TrToFov(0.380380),   0,		1.524,	"D2WX ??? Lens (FL-710)"	),


            // D2WUX
            new ProjectorDefinition(1,	1920,	1200,	 1, TrToFov(1.150688),	TrToFov(1.746512),   0,		0,		"D2WUX Short throw Lens (SL-712)"	),
            new ProjectorDefinition(1,	1920,	1200,	 2, TrToFov(1.684976),	TrToFov(2.880413),   0,		0,		"D2WUX Middle throw Lens (ML-713)"	),
            new ProjectorDefinition(1,	1920,	1200,	 3, TrToFov(2.778921),	TrToFov(4.752674),   0,		0,		"D2WUX Long throw Lens (LL-704)"	),
            new ProjectorDefinition(1,	1920,	1200,	 4, TrToFov(4.745593),	TrToFov(8.098711),   0,		0,		"D2WUX Ultra Long throw Lens (UL-705)"	),
            new ProjectorDefinition(1,	1920,	1200,	 5, TrToFov(0.777612),	TrToFov(0.777612),   0,		0,		"D2WUX ??? Lens (FL-701)"	),
            new ProjectorDefinition(1,	1920,	1200,	 6, TrToFov(0.380380),	TrToFov(0.380380),   0,		1.524,	"D2WUX ??? Lens (FL-710)"	),


            // D2HD
            new ProjectorDefinition(1,	1920,	1080,	 1, TrToFov(1.151165),	TrToFov(1.747005),   0,		0,		"D2HD Short throw Lens (SL-712)"	),
            new ProjectorDefinition(1,	1920,	1080,	 2, TrToFov(1.685525),	TrToFov(2.881024),   0,		0,		"D2HD Middle throw Lens (ML-713)"	),
            new ProjectorDefinition(1,	1920,	1080,	 3, TrToFov(2.780011),	TrToFov(4.754656),   0,		0,		"D2HD Long throw Lens (LL-704)"	),
            new ProjectorDefinition(1,	1920,	1080,	 4, TrToFov(4.747787),	TrToFov(8.100278),   0,		0,		"D2HD Ultra Long throw Lens (UL-705)"	),
            new ProjectorDefinition(1,	1920,	1080,	 5, TrToFov(0.778143),	TrToFov(0.778143),   0,		0,		"D2HD ??? Lens (FL-701)"	),
            new ProjectorDefinition(1,	1920,	1080,	 6, TrToFov(0.380318),	TrToFov(0.380318),   0,		1.523,	"D2HD ??? Lens (FL-710)"	),

            // DD1X
            new ProjectorDefinition(2,	1024,	768,	 1, TrToFov(0.783746),	TrToFov(0.984741),	0,		0,		"DD1X Ultra Short throw Lens (ULS-901)"	),
            new ProjectorDefinition(2,	1024,	768,	 2, TrToFov(1.181143),	TrToFov(1.779388),	0,		0,		"DD1X Short throw Lens (SL-902)"	),
            new ProjectorDefinition(2,	1024,	768,	 3, TrToFov(1.671934),	TrToFov(2.524949),	0,		0,		"DD1X Standard Lens (SD-903X)"	),
            new ProjectorDefinition(2,	1024,	768,	 4, TrToFov(1.671934),	TrToFov(2.524949),	0,		0,		"DD1X Standard Lens (SD-903W)"	),
            new ProjectorDefinition(2,	1024,	768,	 5, TrToFov(2.453489),	TrToFov(3.775493),	0,		0,		"DD1X Middle throw Lens (ML-904)"	),
            new ProjectorDefinition(2,	1024,	768,	 6, TrToFov(3.593397),	TrToFov(5.836480),   0,		0,		"DD1X Long throw Lens (LL-905)"	),
            new ProjectorDefinition(2,	1024,	768,	 7, TrToFov(5.730163),	TrToFov(9.111151),   0,		0,		"DD1X Ultra Long throw Lens (UL-906)"	),
            new ProjectorDefinition(2,	1024,	768,	 8, TrToFov(0.393936),	TrToFov(0.393936),   0,		1.577,	"DD1X ??? Lens (FL-900)"	),


            // DD1WX
            new ProjectorDefinition(2,	1280,	800,	 1, TrToFov(0.796180),	TrToFov(0.997918),		0,		0,		"DD1WX Ultra Short throw Lens (ULS-901)"	),
            new ProjectorDefinition(2,	1280,	800,	 2, TrToFov(1.200460),	TrToFov(1.806431),   0,		0,		"DD1WX Short throw Lens (SL-902)"	),
            new ProjectorDefinition(2,	1280,	800,	 3, TrToFov(1.699105),	TrToFov(2.561756),   0,		0,		"DD1WX Standard Lens (SD-903X)"	),
            new ProjectorDefinition(2,	1280,	800,	 4, TrToFov(1.699105),	TrToFov(2.561756),   0,		0,		"DD1WX Standard Lens (SD-903W)"	),
            new ProjectorDefinition(2,	1280,	800,	 5, TrToFov(2.499069),	TrToFov(3.830329),   0,		0,		"DD1WX Middle throw Lens (ML-904)"	),
            new ProjectorDefinition(2,	1280,	800,	 6, TrToFov(3.651790),	TrToFov(5.922833),   0,		0,		"DD1WX Long throw Lens (LL-905)"	),
            new ProjectorDefinition(2,	1280,	800,	 7, TrToFov(5.806706),	TrToFov(9.227557),   0,		0,		"DD1WX Ultra Long throw Lens (UL-906)"	),
            new ProjectorDefinition(2,	1280,	800,	 8, TrToFov(0.393936),	TrToFov(0.393936),   0,		1.405,	"DD1WX ??? Lens (FL-900)"	),



            // DD1WUX
            new ProjectorDefinition(2,	1920,	1200,	 1, TrToFov(0.760926),	TrToFov(0.953083),   0,		0,		"DD1WUX Ultra Short throw Lens (ULS-901)"	),
            new ProjectorDefinition(2,	1920,	1200,	 2, TrToFov(1.141091),	TrToFov(1.718478),   0,		0,		"DD1WUX Short throw Lens (SL-902)"	),
            new ProjectorDefinition(2,	1920,	1200,	 3, TrToFov(1.615025),	TrToFov(2.437502),   0,		0,		"DD1WUX Standard Lens (SD-903X)"	),
            new ProjectorDefinition(2,	1920,	1200,	 4, TrToFov(1.615025),	TrToFov(2.437502),   0,		0,		"DD1WUX Standard Lens (SD-903W)"	),
            new ProjectorDefinition(2,	1920,	1200,	 5, TrToFov(2.373121),	TrToFov(3.644769),   0,		0,		"DD1WUX Middle throw Lens (ML-904)"	),
            new ProjectorDefinition(2,	1920,	1200,	 6, TrToFov(3.470802),	TrToFov(5.634705),   0,		0,		"DD1WUX Long throw Lens (LL-905)"	),
            new ProjectorDefinition(2,	1920,	1200,	 7, TrToFov(5.529550),	TrToFov(8.790477),   0,		0,		"DD1WUX Ultra Long throw Lens (UL-906)"	),
            new ProjectorDefinition(2,	1920,	1200,	 8, TrToFov(0.393936),	TrToFov(0.393936),   0,		1.405,	"DD1WUX ??? Lens (FL-900)"	),


            // DD1HD
            new ProjectorDefinition(2,	1920,	1080,	 1, TrToFov(0.761447),	TrToFov(0.953414),   0,		0,		"DD1HD Ultra Short throw Lens (ULS-901)"	),
            new ProjectorDefinition(2,	1920,	1080,	 2, TrToFov(1.142347),	TrToFov(1.719725),   0,		0,		"DD1HD Short throw Lens (SL-902)"	),
            new ProjectorDefinition(2,	1920,	1080,	 3, TrToFov(1.616536),	TrToFov(2.438408),   0,		0,		"DD1HD Standard Lens (SD-903X)"	),
            new ProjectorDefinition(2,	1920,	1080,	 4, TrToFov(1.616536),	TrToFov(2.438408),   0,		0,		"DD1HD Standard Lens (SD-903W)"	),
            new ProjectorDefinition(2,	1920,	1080,	 5, TrToFov(2.378646),	TrToFov(3.646221),   0,		0,		"DD1HD Middle throw Lens (ML-904)"	),
            new ProjectorDefinition(2,	1920,	1080,	 6, TrToFov(3.474283),	TrToFov(5.637288),   0,		0,		"DD1HD Long throw Lens (LL-905)"	),
            new ProjectorDefinition(2,	1920,	1080,	 7, TrToFov(5.529105),	TrToFov(8.787824),   0,		0,		"DD1HD Ultra Long throw Lens (UL-906)"	),
            new ProjectorDefinition(2,	1920,	1080,	 8, TrToFov(0.393936),	TrToFov(0.393936),   0,		1.327,	"DD1HD ??? Lens (FL-900)"	),


            // F1X
            new ProjectorDefinition(3,	1024,	768,	 1, TrToFov(1.406339),	TrToFov(2.277270),   0,		0,		"F1X"	),

            // F1WX
            new ProjectorDefinition(3,	1280,	800,	 1, TrToFov(1.407198),	TrToFov(2.278281),   0,		0,		"F1WX"	),

            // F1WUX
            new ProjectorDefinition(3,	1920,	1200,	 1, TrToFov(1.357440),	TrToFov(2.335773),   0,		0,		"F1WUX"	),


            // F1LX
            new ProjectorDefinition(4,	1024,	768,	 1, TrToFov(1.406339),	TrToFov(2.277270),   0,		0,		"F1WL X"	),

            // F1LWX
            new ProjectorDefinition(4,	1280,	800,	 1, TrToFov(1.650000),	TrToFov(2.150000),   0,		0,		"F1WL WX"	),

            // F1LWUX
            new ProjectorDefinition(4,	1920,	1200,	 1, TrToFov(1.357440),	TrToFov(2.335773),   0,		0,		"F1WL WUX"	),

            // D2X
            new ProjectorDefinition(1,	1024,	768,	 7, TrToFov(0.758911),	TrToFov(0.996384),   0,		0,		"D2X Ultra Short Lens (USL-701)"	),

            // D2WX
            new ProjectorDefinition(1,	1280,	800,	 7, TrToFov(0.742832),	TrToFov(0.975275),   0,		0,		"D2WX Ultra Short Lens (USL-701)"	),

            // D2WUX
            new ProjectorDefinition(1,	1920,	1200,	 7, TrToFov(0.742832),	TrToFov(0.975275),   0,		0,		"D2WUX Ultra Short Lens (USL-701)"	),

            // D2HD
            new ProjectorDefinition(1,	1920,	1080,	 7, TrToFov(0.731342),	TrToFov(0.960189),   0,		0,		"D2HD Ultra Short Lens (USL-701)"	),
        };
    }
}
