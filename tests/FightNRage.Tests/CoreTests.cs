/*
 * Checks IxnoNix.Core's value types and helpers with worked numbers: Rectangle geometry, Color
 * blending and Palette's hue, saturation and value construction, vector and integer coordinate
 * arithmetic, and MathBasics.IsBetween. It also checks how PathIndexer maps virtual paths onto
 * plain or gzip-compressed files. Nothing here needs the game host. The PathIndexer check builds
 * its own data folder and .dat index in a fresh temp directory and deletes it afterwards.
 */
using System.IO;
using System.IO.Compression;
using System.Text;
using IxnoNix.Core;
using Xunit;

namespace FightNRage.Tests
{
    public class CoreTests
    {
        #region Rectangle
        /// <summary>
        /// Edges count as outside: the first rectangle covers x 0 to 9, so one at x 10 only touches
        /// it, while one at (9, 9) shares a single pixel. The instance Intersects and the empty
        /// check on the static result must agree.
        /// </summary>
        [Theory]
        [InlineData(5, 5, true)]     // overlapping
        [InlineData(10, 0, false)]   // touching on the right edge
        [InlineData(0, 10, false)]   // touching on the bottom edge
        [InlineData(9, 9, true)]     // one pixel shared
        [InlineData(-10, 0, false)]  // touching on the left edge
        public void RectanglesIntersectOnlyWhenTheyShareArea(int aX, int aY, bool aExpected)
        {
            var first = new Rectangle(0, 0, 10, 10);
            var second = new Rectangle(aX, aY, 10, 10);

            Assert.Equal(aExpected, first.Intersects(second));
            Assert.Equal(aExpected, !Rectangle.Intersects(first, second).IsEmpty);
        }

        [Fact]
        public void IntersectionIsTheSharedAreaAndUnionTheBoundingBox()
        {
            var first = new Rectangle(0, 0, 10, 10);
            var second = new Rectangle(6, -2, 10, 5);

            // The overlap is x 6 to 10 (width 4) and y 0 to 3 (height 3). The union spans x 0 to
            // 16 and y -2 to 10, giving 16 by 12.
            Assert.Equal(new Rectangle(6, 0, 4, 3), Rectangle.Intersects(first, second));
            Assert.Equal(new Rectangle(0, -2, 16, 12), Rectangle.Union(first, second));
        }

        [Fact]
        public void ConstrainShrinksOrGrowsOnEverySide()
        {
            var rectangle = new Rectangle(10, 20, 30, 40);

            // Each side moves inward by the amount: x goes from 10 to 12 and width to 30 - 2 * 2 =
            // 26. A negative amount moves outward, giving x 7 and width 36.
            Assert.Equal(new Rectangle(12, 22, 26, 36), Rectangle.Constrain(rectangle, 2));
            Assert.Equal(new Rectangle(7, 17, 36, 46), rectangle.Constrain(-3));
        }

        [Fact]
        public void FlipMirrorsAroundTheAxisPoint()
        {
            // a 16x8 image whose axis is its bottom centre
            Rectangle bounds = Rectangle.ApplyAxis(new Rectangle(0, 0, 16, 8), new Vector2D(8, 8));

            // ApplyAxis subtracts the axis, which moves the box to (-8, -8). The box is centred on
            // x 0, so a horizontal flip leaves it unchanged. A vertical flip mirrors y -8..0 to
            // 0..8, and a box over x 2..6 mirrors to -6..-2.
            Assert.Equal(new Rectangle(-8, -8, 16, 8), bounds);
            Assert.Equal(new Rectangle(-8, -8, 16, 8), Rectangle.GetFliped(bounds, true, false));
            Assert.Equal(new Rectangle(-8, 0, 16, 8), Rectangle.GetFliped(bounds, false, true));
            Assert.Equal(new Rectangle(-6, -8, 4, 8), Rectangle.GetFliped(new Rectangle(2, -8, 4, 8), true, false));
        }

        [Fact]
        public void CutRightLimitsTheRightEdgeOnly()
        {
            var bar = new Rectangle(10, 0, 50, 4);
            // 40 is inside, so the right edge moves from 60 to 40, leaving width 30. 100 lies
            // beyond the right edge and changes nothing. 5 is left of the left edge at 10, which
            // leaves the bar empty.
            bar.CutRight(40);
            Assert.Equal(new Rectangle(10, 0, 30, 4), bar);

            bar.CutRight(100);
            Assert.Equal(30, bar.Width);

            bar.CutRight(5);
            Assert.True(bar.IsEmpty);
        }

        [Fact]
        public void CreateFromLRTBAndEdgesAgree()
        {
            // Left 4, right 20, top 8 and bottom 14 give width 16, height 6 and centre (12, 11).
            Rectangle rectangle = Rectangle.CreateFromLRTB(4, 20, 8, 14);

            Assert.Equal(new Rectangle(4, 8, 16, 6), rectangle);
            Assert.Equal(20, rectangle.Right);
            Assert.Equal(14, rectangle.Bottom);
            Assert.Equal(new Coord2D(12, 11), rectangle.Center);
        }
        #endregion

        #region Colour
        [Fact]
        public void BlendMultipliesEveryChannel()
        {
            var color = new Color(255, 128, 64, 255);

            Assert.Equal(color, color.Blend(Palette.WHITE));
            // Channels multiply as fractions of 255: 255 * 128 / 255 = 128, 128 * 128 / 255 is
            // about 64, and 64 * 128 / 255 is about 32, with alpha 128. Blending with white leaves
            // a colour unchanged.
            Assert.Equal(new Color(128, 64, 32, 128), color.Blend(new Color(128, 128, 128, 128)));
            Assert.Equal(color.Blend(Palette.GRAY), Color.BlendTint(color, Palette.GRAY));
        }

        [Fact]
        public void BlendTintWithAValueMovesFromOneColourToTheOther()
        {
            Assert.Equal(Palette.BLACK, Color.BlendTint(Palette.BLACK, Palette.WHITE, 0f));
            Assert.Equal(Palette.WHITE, Color.BlendTint(Palette.BLACK, Palette.WHITE, 1f));
            // Halfway from black to white is 127.5, which comes out as 128. Red to blue at 0.75
            // gives red 255 * 0.25 = 63.75, so 64, and blue 191.25, so 191.
            Assert.Equal(new Color(128, 128, 128), Color.BlendTint(Palette.BLACK, Palette.WHITE, 0.5f));
            Assert.Equal(new Color(64, 0, 191), Color.BlendTint(Palette.RED, Palette.BLUE, 0.75f));
        }

        [Fact]
        public void FloatChannelsMapOntoBytes()
        {
            // Float channels scale by 255, so 0.5 becomes 128 and an alpha of 0.25 becomes 64.
            Assert.Equal(new Color(255, 128, 0, 255), new Color(1f, 0.5f, 0f));
            Assert.Equal(new Color(255, 0, 0, 64), new Color(Palette.RED, 0.25f));
            Assert.Equal(new ColorF(1f, 0f, 0f, 1f), Palette.RED.ToColorF());
        }

        /// <summary>
        /// Hue is in radians: 2π/3 ≈ 2.094 gives green and 4π/3 gives blue. -2π/3 wraps round to
        /// blue, and 2π + 2π/3 ≈ 8.378 to green.
        /// </summary>
        [Theory]
        [InlineData(0f, 255, 0, 0)]
        [InlineData(2.0943951f, 0, 255, 0)]    // a third of a turn
        [InlineData(4.1887902f, 0, 0, 255)]    // two thirds
        [InlineData(-2.0943951f, 0, 0, 255)]   // negative hues wrap
        [InlineData(8.3775804f, 0, 255, 0)]    // beyond a turn
        public void CreateColorTurnsTheHueInRadians(float aHue, int aR, int aG, int aB)
        {
            Assert.Equal(new Color((byte)aR, (byte)aG, (byte)aB), Palette.CreateColor(aHue));
        }

        [Fact]
        public void CreateColorAppliesSaturationAndValue()
        {
            // Saturation 0.5 at full value lifts the other two channels to 128, while value 0.25
            // scales red down to 64.
            Assert.Equal(new Color(255, 128, 128), Palette.CreateColor(0f, 0.5f, 1f));
            Assert.Equal(new Color(64, 0, 0), Palette.CreateColor(0f, 1f, 0.25f));
            Assert.Equal(Palette.GRAY, Palette.CreateGray(0.5f));
        }

        [Fact]
        public void HexColourWrittenByTheEditorReadsBack()
        {
            var color = new Color(18, 171, 254);

            // 18, 171 and 254 are 12, AB and FE in uppercase hex, and Palette.CreateColor reads
            // the string back once a '#' is put in front.
            Assert.Equal("12ABFE", color.ToStringHexRGB());
            Assert.Equal(color, Palette.CreateColor("#" + color.ToStringHexRGB()));
        }

        [Fact]
        public void ComplementaryColourTurnsTheHueHalfway()
        {
            Assert.Equal(Palette.CYAN, Palette.GetComplementary(Palette.RED));
            // Each channel becomes max + min minus itself. For (96, 128, 32) that is 160 - 96 =
            // 64, 160 - 128 = 32 and 160 - 32 = 128. A gray is its own complement.
            Assert.Equal(new Color(64, 32, 128), Palette.GetComplementary(new Color(96, 128, 32)));
            Assert.Equal(Palette.GRAY, Palette.GetComplementary(Palette.GRAY));
        }
        #endregion

        #region Vectors and coordinates
        /// <summary>
        /// Rounding sends halves up, so 1.5 becomes 2 but -1.5 becomes -1, while -1.6 becomes -2.
        /// Plain conversion truncates toward zero, so -1.6 becomes -1 and -0.4 becomes 0.
        /// </summary>
        [Theory]
        [InlineData(1.5f, 2, 1)]
        [InlineData(1.49f, 1, 1)]
        [InlineData(-1.5f, -1, -1)]
        [InlineData(-1.6f, -2, -1)]
        [InlineData(-0.4f, 0, 0)]
        public void RoundedConversionRoundsHalvesUpAndPlainConversionTruncates(float aValue, int aRounded, int aTruncated)
        {
            var vector = new Vector2D(aValue, aValue);
            Assert.Equal(new Coord2D(aRounded, aRounded), vector.ToCoord2DRounded());
            Assert.Equal(new Coord2D(aTruncated, aTruncated), vector.ToCoord2D());

            var vector3D = new Vector3D(aValue, aValue, aValue);
            Assert.Equal(new Coord3D(aRounded, aRounded, aRounded), vector3D.ToCoord3DRounded());
            Assert.Equal(new Coord3D(aTruncated, aTruncated, aTruncated), vector3D.ToCoord3D());
        }

        [Fact]
        public void VectorArithmetic()
        {
            var a = new Vector2D(3, 4);
            var b = new Vector2D(1, -2);

            Assert.Equal(new Vector2D(4, 2), a + b);
            Assert.Equal(new Vector2D(2, 6), a - b);
            // Multiplying two vectors works component by component: (3 * 1, 4 * -2).
            Assert.Equal(new Vector2D(3, -8), a * b);
            Assert.Equal(new Vector2D(1.5f, 2), a / 2);
            Assert.Equal(new Vector2D(-3, -4), a * -1);
            // (3, 4) has length 5, and the point halfway between a and b is (2, 1).
            Assert.Equal(5f, a.Length());
            Assert.Equal(5f, Vector2D.Distance(b, b + a));
            Assert.Equal(new Vector2D(2, 1), Vector2D.Median(a, b, 0.5f));
            Assert.Equal(MathBasics.PI_OVER_TWO, Vector2D.Down.Angle());
        }

        [Fact]
        public void NormalizedVectorHasUnitLength()
        {
            var vector = new Vector3D(2, 3, 6);
            vector.Normalize();

            Assert.Equal(1f, vector.LengthSquared(), 5);
            // (2, 3, 6) has length 7, so X becomes 2/7; the comparisons use 5 decimal places.
            Assert.Equal(2f / 7f, vector.X, 5);
        }

        [Fact]
        public void CoordinateArithmetic()
        {
            var coord = new Coord2D(3, -2);

            Assert.Equal(new Coord2D(5, -1), coord + new Coord2D(2, 1));
            Assert.Equal(new Coord2D(1, -3), coord - new Coord2D(2, 1));
            Assert.Equal(new Coord2D(6, -8), coord * new Coord2D(2, 4));
            // 3 * 1.5 = 4.5 comes out as 5, and -2 * 1.5 = -3.
            Assert.Equal(new Coord2D(5, -3), coord * 1.5f);
            Assert.Equal("3,-2", coord.ToStringXY());

            coord.Add(new Coord2D(1, 1));
            // (3, -2) + (1, 1) = (4, -1), and adding (-4, 1) brings it to zero.
            coord.Add(-4, 1);
            Assert.True(coord.IsZero());

            // UP scaled by 32 lowers y by 32, so y goes from 1 to -31.
            Assert.Equal(new Coord3D(1, -31, 2), new Coord3D(1, 1, 2) + Coord3D.UP * 32);
        }

        [Fact]
        public void Coord3DProjectsThroughAPerspective()
        {
            IxnoNix.Core.Perspective.Function perspective = aPos => new Coord2D(aPos.X, aPos.Y + aPos.Z / 2);
            var position = new Coord3D(10, -4, 20);

            Assert.Equal(new Coord2D(10, -4), position.Get2D());
            // The perspective adds half of z to y: -4 + 20 / 2 = 6. Without a perspective, z is
            // simply dropped.
            Assert.Equal(new Coord2D(10, 6), position.Get2D(perspective));
        }
        #endregion

        #region MathBasics
        [Fact]
        public void IsBetweenIncludesOrExcludesTheLimitsInEitherOrder()
        {
            // The last argument decides whether the limits count. The limits may come in either
            // order, as with 'c' between 'z' and 'a'.
            Assert.True(MathBasics.IsBetween(5, 1, 5, true));
            Assert.False(MathBasics.IsBetween(5, 1, 5, false));
            Assert.True(((int)'c').IsBetween('z', 'a', false));
            Assert.False(0.5f.IsBetween(1f, 2f, true));
        }
        #endregion

        #region PathIndexer
        [Fact]
        public void PathIndexerResolvesPlainAndIndexedCompressedPaths()
        {
            // A new GUID-named folder is used on each run, and the finally deletes it with
            // everything inside.
            string folder = Path.Combine(Path.GetTempPath(), "fnr_core_tests_" + System.Guid.NewGuid().ToString("N"));
            string dataName = Path.Combine(folder, "data");
            Directory.CreateDirectory(dataName);
            try
            {
                File.WriteAllText(Path.Combine(dataName, "plain.txt"), "packed plain");
                using (var gzip = new GZipStream(File.Create(Path.Combine(dataName, "0001.gz")), CompressionMode.Compress))
                {
                    byte[] xml = Encoding.UTF8.GetBytes("<Library name=\"packed\" />");
                    gzip.Write(xml, 0, xml.Length);
                }
                // Each index line maps a virtual path to a file in the data folder as
                // "virtual|file", and a trailing empty line is written too. The index sits beside
                // the folder as data.dat, and SetFromDatFile is given the name without .dat.
                File.WriteAllLines(dataName + ".dat", new[] { "core_tests/lib.xml|0001.gz", "core_tests/plain.txt|plain.txt", "" });
                string unpacked = Path.Combine(folder, "unpacked.txt");
                File.WriteAllText(unpacked, "unpacked");

                PathIndexer.SetFromDatFile(dataName);

                string xmlPath = PathIndexer.GetPath("core_tests/lib.xml", true);
                // The indexed xml resolves to the .gz file, which is reported as compressed, and
                // GetXml reads the XML through it.
                Assert.Equal(Path.Combine(dataName, "0001.gz"), xmlPath);
                Assert.True(PathIndexer.IsCompressed(xmlPath));
                Assert.Equal("packed", PathIndexer.GetXml(xmlPath).DocumentElement.GetAttribute("name"));

                string plainPath = PathIndexer.GetPath("core_tests/plain.txt");
                Assert.False(PathIndexer.IsCompressed(plainPath));
                // The plain entry resolves to the uncompressed file inside the data folder and
                // reads back unchanged.
                Assert.Equal("packed plain", PathIndexer.ReadAllText(plainPath));

                // paths the index lacks are the plain files
                Assert.Equal(unpacked, PathIndexer.GetPath(unpacked));
                Assert.Equal("unpacked", PathIndexer.ReadAllText(PathIndexer.GetPath(unpacked)));
                // A relative path missing from the index comes back as its full path from the
                // current directory, even with the second argument true.
                Assert.Equal(Path.GetFullPath("temp/bg.xml"), PathIndexer.GetPath("temp/bg.xml", true));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
        #endregion
    }
}
