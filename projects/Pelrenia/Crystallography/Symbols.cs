/*
 * Builds the space-group catalogue once, on first use of the class, by parsing a pipe-separated
 * text table into one SpaceGroupInfo per row. The static field initializer calls Build, which
 * splits the table into lines and fields, composes the full and short Hermann-Mauguin symbols with
 * any origin or axes suffix, and derives the lattice system from the space-group number alone.
 * Short rewrites only the monoclinic symbols. Catalogue order is table order: the run from 1 to
 * 230 comes first, then further settings are appended, so one number can occupy many rows. Lattice
 * and Laue are byte enums whose numeric values are what gets stored.
 */
namespace Pelrenia.Crystallography;

/// <summary>The space-group catalogue: every setting of the 230 space-group types that International Tables lists.</summary>
public static partial class Symbols
{
    /// <summary>Lattice system of a cell; the values are those stored with a crystal (the COD lattice codes).</summary>
    public enum Lattice : byte
    {
        /// <summary>
        /// Values are set explicitly and are stored as bytes, so renumbering any member changes how
        /// previously stored crystals read back.
        /// </summary>
        Cubic = 0,
        Hexagonal = 1,
        Tetragonal = 2,
        /// <summary>Rhombohedral axes (a = b = c, alpha = beta = gamma).</summary>
        Rhombohedral = 3,
        /// <summary>
        /// Trigonal shares the value 3 with Rhombohedral, so the two compare equal and Build's
        /// Rhombohedral results are also Trigonal. Enum.ToString on 3 may give either name.
        /// </summary>
        Trigonal = 3,
        /// <summary>
        /// Orthorhombic, Monoclinic and Triclinic continue from 4 to 6 after the shared value 3, so
        /// no other value is duplicated.
        /// </summary>
        Orthorhombic = 4,
        Monoclinic = 5,
        Triclinic = 6
    }

    /// <summary>The eleven Laue classes; -3m in its two orientations on hexagonal axes.</summary>
    public enum Laue : byte
    {
        /// <summary>
        /// These members have no explicit values, so they take 0 to 11 in declaration order (L_1 is
        /// 0, Lm_3m is 11). Inserting or reordering a member shifts every later value.
        /// </summary>
        L_1, L2m, Lmmm, L4m, L4mmm, L_3, L_3m1, L_31m, L6m, L6mmm, Lm_3, Lm_3m
    }

    /// <summary>Every setting, in catalogue order; <see cref="SpaceGroupInfo.Index"/> is the position here.</summary>
    public static readonly SpaceGroupInfo[] SpaceGroups = Build();

    /// <summary>
    /// Runs once from the SpaceGroups initializer and returns one entry per non-empty table line. A
    /// row with fewer than five fields throws IndexOutOfRangeException, and a non-numeric or
    /// over-255 number makes byte.Parse throw. Either failure surfaces as a type-initialization
    /// failure of Symbols.
    /// </summary>
    private static SpaceGroupInfo[] Build()
    {
        // RemoveEmptyEntries drops blank lines, so the array index counts only real rows. The
        // TrimEnd on each row later removes a carriage return left by CRLF line endings, which
        // would otherwise stay attached to the Hall field.
        string[] lines = Table.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        // Sized to the row count, so each Index equals the row's position in SpaceGroups as the
        // field's documentation promises.
        var groups = new SpaceGroupInfo[lines.Length];
        // Row order is kept as written. Because extra settings are appended after the 1-to-230
        // run, a search by ITCNumber that takes the first match finds the row in the main run. For
        // example, number 5 first matches "C 1 2 1", not the later "I 1 21 1".
        for (int i = 0; i < lines.Length; i++)
        {
            // number|Hermann-Mauguin|origin choice or axes|setting qualifier|Hall symbol
            string[] f = lines[i].TrimEnd('\r').Split('|');
            // Invariant culture keeps parsing independent of the machine's regional settings. A
            // byte holds every number up to 230, and 0 would still parse and fall into the
            // Triclinic arm below.
            byte number = byte.Parse(f[0], System.Globalization.CultureInfo.InvariantCulture);
            // The origin choice or axes code becomes a colon suffix. Number 48 with "1" yields "P
            // n n n:1", 146 with "R" yields "R 3:R", and rows with an empty third field, such as
            // 19 "P 21 21 21", get no suffix.
            string suffix = f[2].Length > 0 ? ":" + f[2] : string.Empty;
            // Short is given the bare symbol and the suffix is added after it, so "P 1 21/c 1"
            // gives "P 21/c", and an origin-choice row keeps its ":1" or ":2" on both forms.
            // Qualifier is often empty and repeats across rows, so (number, qualifier) does not
            // identify a row uniquely. The lattice arms are tested top to bottom, so each bound
            // only catches numbers above the previous one. In 143 to 167 only an "R" axes code
            // gives Rhombohedral: 146 "R 3:H" is Hexagonal, 146 "R 3:R" is Rhombohedral, and 143
            // "P 3" is Hexagonal. Everything above 194 is Cubic.
            groups[i] = new SpaceGroupInfo
            {
                Index = i,
                ITCNumber = number,
                HermannMauguin = f[1] + suffix,
                ShortHM = Short(f[1], number) + suffix,
                Extension = f[2],
                Qualifier = f[3],
                Hall = f[4],
                Lattice = number switch
                {
                    <= 2 => Lattice.Triclinic,
                    <= 15 => Lattice.Monoclinic,
                    <= 74 => Lattice.Orthorhombic,
                    <= 142 => Lattice.Tetragonal,
                    <= 167 => f[2] == "R" ? Lattice.Rhombohedral : Lattice.Hexagonal,
                    <= 194 => Lattice.Hexagonal,
                    _ => Lattice.Cubic
                }
            };
        }
        // The array stays reachable through the static readonly field. Readonly fixes the
        // reference only, so code holding the field can still replace elements.
        return groups;
    }

    /// <summary>The short symbol of a monoclinic full symbol drops its 1 axes: <c>P 1 21/c 1</c> gives <c>P 21/c</c>.</summary>
    private static string Short(string full, byte number)
    {
        // Numbers outside 3 to 15 keep their full symbol unchanged. For example, 19 "P 21 21 21"
        // and 2 "P -1" pass through as they are.
        if (number < 3 || number > 15) return full;
        // A monoclinic full symbol splits on single spaces into the centring letter followed by
        // three axis symbols.
        string[] parts = full.Split(' ');
        // Skip(1) passes over the centring letter and First takes the first axis that is not "1".
        // "P 2/m 1 1" gives "P 2/m", and the appended "C 1 1 21" gives "C 21". If all three axes
        // were "1", First would throw InvalidOperationException, but every monoclinic row in the
        // table has a non-"1" axis. Symbols that do not split into exactly four parts are returned
        // whole.
        return parts.Length == 4 ? parts[0] + " " + parts.Skip(1).First(p => p != "1") : full;
    }

    /// <summary>number|Hermann-Mauguin|origin choice or axes|setting qualifier|Hall symbol, one setting a line.</summary>
    private const string Table = """
1|P 1|||P 1
2|P -1|||-P 1
3|P 1 2 1||b|P 2y
3|P 1 1 2||c|P 2
3|P 2 1 1||a|P 2x
4|P 1 21 1||b|P 2yb
4|P 1 1 21||c|P 2c
4|P 21 1 1||a|P 2xa
5|C 1 2 1||b1|C 2y
5|A 1 2 1||b2|A 2y
5|I 1 2 1||b3|I 2y
5|A 1 1 2||c1|A 2
5|B 1 1 2||c2|B 2
5|I 1 1 2||c3|I 2
5|B 2 1 1||a1|B 2x
5|C 2 1 1||a2|C 2x
5|I 2 1 1||a3|I 2x
6|P 1 m 1||b|P -2y
6|P 1 1 m||c|P -2
6|P m 1 1||a|P -2x
7|P 1 c 1||b1|P -2yc
7|P 1 n 1||b2|P -2yac
7|P 1 a 1||b3|P -2ya
7|P 1 1 a||c1|P -2a
7|P 1 1 n||c2|P -2ab
7|P 1 1 b||c3|P -2b
7|P b 1 1||a1|P -2xb
7|P n 1 1||a2|P -2xbc
7|P c 1 1||a3|P -2xc
8|C 1 m 1||b1|C -2y
8|A 1 m 1||b2|A -2y
8|I 1 m 1||b3|I -2y
8|A 1 1 m||c1|A -2
8|B 1 1 m||c2|B -2
8|I 1 1 m||c3|I -2
8|B m 1 1||a1|B -2x
8|C m 1 1||a2|C -2x
8|I m 1 1||a3|I -2x
9|C 1 c 1||b1|C -2yc
9|A 1 n 1||b2|A -2yab
9|I 1 a 1||b3|I -2ya
9|A 1 a 1||-b1|A -2ya
9|C 1 n 1||-b2|C -2yac
9|I 1 c 1||-b3|I -2yc
9|A 1 1 a||c1|A -2a
9|B 1 1 n||c2|B -2ab
9|I 1 1 b||c3|I -2b
9|B 1 1 b||-c1|B -2b
9|A 1 1 n||-c2|A -2ab
9|I 1 1 a||-c3|I -2a
9|B b 1 1||a1|B -2xb
9|C n 1 1||a2|C -2xac
9|I c 1 1||a3|I -2xc
9|C c 1 1||-a1|C -2xc
9|B n 1 1||-a2|B -2xab
9|I b 1 1||-a3|I -2xb
10|P 1 2/m 1||b|-P 2y
10|P 1 1 2/m||c|-P 2
10|P 2/m 1 1||a|-P 2x
11|P 1 21/m 1||b|-P 2yb
11|P 1 1 21/m||c|-P 2c
11|P 21/m 1 1||a|-P 2xa
12|C 1 2/m 1||b1|-C 2y
12|A 1 2/m 1||b2|-A 2y
12|I 1 2/m 1||b3|-I 2y
12|A 1 1 2/m||c1|-A 2
12|B 1 1 2/m||c2|-B 2
12|I 1 1 2/m||c3|-I 2
12|B 2/m 1 1||a1|-B 2x
12|C 2/m 1 1||a2|-C 2x
12|I 2/m 1 1||a3|-I 2x
13|P 1 2/c 1||b1|-P 2yc
13|P 1 2/n 1||b2|-P 2yac
13|P 1 2/a 1||b3|-P 2ya
13|P 1 1 2/a||c1|-P 2a
13|P 1 1 2/n||c2|-P 2ab
13|P 1 1 2/b||c3|-P 2b
13|P 2/b 1 1||a1|-P 2xb
13|P 2/n 1 1||a2|-P 2xbc
13|P 2/c 1 1||a3|-P 2xc
14|P 1 21/c 1||b1|-P 2ybc
14|P 1 21/n 1||b2|-P 2yn
14|P 1 21/a 1||b3|-P 2yab
14|P 1 1 21/a||c1|-P 2ac
14|P 1 1 21/n||c2|-P 2n
14|P 1 1 21/b||c3|-P 2bc
14|P 21/b 1 1||a1|-P 2xab
14|P 21/n 1 1||a2|-P 2xn
14|P 21/c 1 1||a3|-P 2xac
15|C 1 2/c 1||b1|-C 2yc
15|A 1 2/n 1||b2|-A 2yab
15|I 1 2/a 1||b3|-I 2ya
15|A 1 2/a 1||-b1|-A 2ya
15|C 1 2/n 1||-b2|-C 2yac
15|I 1 2/c 1||-b3|-I 2yc
15|A 1 1 2/a||c1|-A 2a
15|B 1 1 2/n||c2|-B 2ab
15|I 1 1 2/b||c3|-I 2b
15|B 1 1 2/b||-c1|-B 2b
15|A 1 1 2/n||-c2|-A 2ab
15|I 1 1 2/a||-c3|-I 2a
15|B 2/b 1 1||a1|-B 2xb
15|C 2/n 1 1||a2|-C 2xac
15|I 2/c 1 1||a3|-I 2xc
15|C 2/c 1 1||-a1|-C 2xc
15|B 2/n 1 1||-a2|-B 2xab
15|I 2/b 1 1||-a3|-I 2xb
16|P 2 2 2|||P 2 2
17|P 2 2 21|||P 2c 2
17|P 21 2 2||cab|P 2a 2a
17|P 2 21 2||bca|P 2 2b
18|P 21 21 2|||P 2 2ab
18|P 2 21 21||cab|P 2bc 2
18|P 21 2 21||bca|P 2ac 2ac
19|P 21 21 21|||P 2ac 2ab
20|C 2 2 21|||C 2c 2
20|A 21 2 2||cab|A 2a 2a
20|B 2 21 2||bca|B 2 2b
21|C 2 2 2|||C 2 2
21|A 2 2 2||cab|A 2 2
21|B 2 2 2||bca|B 2 2
22|F 2 2 2|||F 2 2
23|I 2 2 2|||I 2 2
24|I 21 21 21|||I 2b 2c
25|P m m 2|||P 2 -2
25|P 2 m m||cab|P -2 2
25|P m 2 m||bca|P -2 -2
26|P m c 21|||P 2c -2
26|P c m 21||ba-c|P 2c -2c
26|P 21 m a||cab|P -2a 2a
26|P 21 a m||-cba|P -2 2a
26|P b 21 m||bca|P -2 -2b
26|P m 21 b||a-cb|P -2b -2
27|P c c 2|||P 2 -2c
27|P 2 a a||cab|P -2a 2
27|P b 2 b||bca|P -2b -2b
28|P m a 2|||P 2 -2a
28|P b m 2||ba-c|P 2 -2b
28|P 2 m b||cab|P -2b 2
28|P 2 c m||-cba|P -2c 2
28|P c 2 m||bca|P -2c -2c
28|P m 2 a||a-cb|P -2a -2a
29|P c a 21|||P 2c -2ac
29|P b c 21||ba-c|P 2c -2b
29|P 21 a b||cab|P -2b 2a
29|P 21 c a||-cba|P -2ac 2a
29|P c 21 b||bca|P -2bc -2c
29|P b 21 a||a-cb|P -2a -2ab
30|P n c 2|||P 2 -2bc
30|P c n 2||ba-c|P 2 -2ac
30|P 2 n a||cab|P -2ac 2
30|P 2 a n||-cba|P -2ab 2
30|P b 2 n||bca|P -2ab -2ab
30|P n 2 b||a-cb|P -2bc -2bc
31|P m n 21|||P 2ac -2
31|P n m 21||ba-c|P 2bc -2bc
31|P 21 m n||cab|P -2ab 2ab
31|P 21 n m||-cba|P -2 2ac
31|P n 21 m||bca|P -2 -2bc
31|P m 21 n||a-cb|P -2ab -2
32|P b a 2|||P 2 -2ab
32|P 2 c b||cab|P -2bc 2
32|P c 2 a||bca|P -2ac -2ac
33|P n a 21|||P 2c -2n
33|P b n 21||ba-c|P 2c -2ab
33|P 21 n b||cab|P -2bc 2a
33|P 21 c n||-cba|P -2n 2a
33|P c 21 n||bca|P -2n -2ac
33|P n 21 a||a-cb|P -2ac -2n
34|P n n 2|||P 2 -2n
34|P 2 n n||cab|P -2n 2
34|P n 2 n||bca|P -2n -2n
35|C m m 2|||C 2 -2
35|A 2 m m||cab|A -2 2
35|B m 2 m||bca|B -2 -2
36|C m c 21|||C 2c -2
36|C c m 21||ba-c|C 2c -2c
36|A 21 m a||cab|A -2a 2a
36|A 21 a m||-cba|A -2 2a
36|B b 21 m||bca|B -2 -2b
36|B m 21 b||a-cb|B -2b -2
37|C c c 2|||C 2 -2c
37|A 2 a a||cab|A -2a 2
37|B b 2 b||bca|B -2b -2b
38|A m m 2|||A 2 -2
38|B m m 2||ba-c|B 2 -2
38|B 2 m m||cab|B -2 2
38|C 2 m m||-cba|C -2 2
38|C m 2 m||bca|C -2 -2
38|A m 2 m||a-cb|A -2 -2
39|A b m 2|||A 2 -2b
39|B m a 2||ba-c|B 2 -2a
39|B 2 c m||cab|B -2a 2
39|C 2 m b||-cba|C -2a 2
39|C m 2 a||bca|C -2a -2a
39|A c 2 m||a-cb|A -2b -2b
40|A m a 2|||A 2 -2a
40|B b m 2||ba-c|B 2 -2b
40|B 2 m b||cab|B -2b 2
40|C 2 c m||-cba|C -2c 2
40|C c 2 m||bca|C -2c -2c
40|A m 2 a||a-cb|A -2a -2a
41|A b a 2|||A 2 -2ab
41|B b a 2||ba-c|B 2 -2ab
41|B 2 c b||cab|B -2ab 2
41|C 2 c b||-cba|C -2ac 2
41|C c 2 a||bca|C -2ac -2ac
41|A c 2 a||a-cb|A -2ab -2ab
42|F m m 2|||F 2 -2
42|F 2 m m||cab|F -2 2
42|F m 2 m||bca|F -2 -2
43|F d d 2|||F 2 -2d
43|F 2 d d||cab|F -2d 2
43|F d 2 d||bca|F -2d -2d
44|I m m 2|||I 2 -2
44|I 2 m m||cab|I -2 2
44|I m 2 m||bca|I -2 -2
45|I b a 2|||I 2 -2c
45|I 2 c b||cab|I -2a 2
45|I c 2 a||bca|I -2b -2b
46|I m a 2|||I 2 -2a
46|I b m 2||ba-c|I 2 -2b
46|I 2 m b||cab|I -2b 2
46|I 2 c m||-cba|I -2c 2
46|I c 2 m||bca|I -2c -2c
46|I m 2 a||a-cb|I -2a -2a
47|P m m m|||-P 2 2
48|P n n n|1||P 2 2 -1n
48|P n n n|2||-P 2ab 2bc
49|P c c m|||-P 2 2c
49|P m a a||cab|-P 2a 2
49|P b m b||bca|-P 2b 2b
50|P b a n|1||P 2 2 -1ab
50|P b a n|2||-P 2ab 2b
50|P n c b|1|cab|P 2 2 -1bc
50|P n c b|2|cab|-P 2b 2bc
50|P c n a|1|bca|P 2 2 -1ac
50|P c n a|2|bca|-P 2a 2c
51|P m m a|||-P 2a 2a
51|P m m b||ba-c|-P 2b 2
51|P b m m||cab|-P 2 2b
51|P c m m||-cba|-P 2c 2c
51|P m c m||bca|-P 2c 2
51|P m a m||a-cb|-P 2 2a
52|P n n a|||-P 2a 2bc
52|P n n b||ba-c|-P 2b 2n
52|P b n n||cab|-P 2n 2b
52|P c n n||-cba|-P 2ab 2c
52|P n c n||bca|-P 2ab 2n
52|P n a n||a-cb|-P 2n 2bc
53|P m n a|||-P 2ac 2
53|P n m b||ba-c|-P 2bc 2bc
53|P b m n||cab|-P 2ab 2ab
53|P c n m||-cba|-P 2 2ac
53|P n c m||bca|-P 2 2bc
53|P m a n||a-cb|-P 2ab 2
54|P c c a|||-P 2a 2ac
54|P c c b||ba-c|-P 2b 2c
54|P b a a||cab|-P 2a 2b
54|P c a a||-cba|-P 2ac 2c
54|P b c b||bca|-P 2bc 2b
54|P b a b||a-cb|-P 2b 2ab
55|P b a m|||-P 2 2ab
55|P m c b||cab|-P 2bc 2
55|P c m a||bca|-P 2ac 2ac
56|P c c n|||-P 2ab 2ac
56|P n a a||cab|-P 2ac 2bc
56|P b n b||bca|-P 2bc 2ab
57|P b c m|||-P 2c 2b
57|P c a m||ba-c|-P 2c 2ac
57|P m c a||cab|-P 2ac 2a
57|P m a b||-cba|-P 2b 2a
57|P b m a||bca|-P 2a 2ab
57|P c m b||a-cb|-P 2bc 2c
58|P n n m|||-P 2 2n
58|P m n n||cab|-P 2n 2
58|P n m n||bca|-P 2n 2n
59|P m m n|1||P 2 2ab -1ab
59|P m m n|2||-P 2ab 2a
59|P n m m|1|cab|P 2bc 2 -1bc
59|P n m m|2|cab|-P 2c 2bc
59|P m n m|1|bca|P 2ac 2ac -1ac
59|P m n m|2|bca|-P 2c 2a
60|P b c n|||-P 2n 2ab
60|P c a n||ba-c|-P 2n 2c
60|P n c a||cab|-P 2a 2n
60|P n a b||-cba|-P 2bc 2n
60|P b n a||bca|-P 2ac 2b
60|P c n b||a-cb|-P 2b 2ac
61|P b c a|||-P 2ac 2ab
61|P c a b||ba-c|-P 2bc 2ac
62|P n m a|||-P 2ac 2n
62|P m n b||ba-c|-P 2bc 2a
62|P b n m||cab|-P 2c 2ab
62|P c m n||-cba|-P 2n 2ac
62|P m c n||bca|-P 2n 2a
62|P n a m||a-cb|-P 2c 2n
63|C m c m|||-C 2c 2
63|C c m m||ba-c|-C 2c 2c
63|A m m a||cab|-A 2a 2a
63|A m a m||-cba|-A 2 2a
63|B b m m||bca|-B 2 2b
63|B m m b||a-cb|-B 2b 2
64|C m c a|||-C 2ac 2
64|C c m b||ba-c|-C 2ac 2ac
64|A b m a||cab|-A 2ab 2ab
64|A c a m||-cba|-A 2 2ab
64|B b c m||bca|-B 2 2ab
64|B m a b||a-cb|-B 2ab 2
65|C m m m|||-C 2 2
65|A m m m||cab|-A 2 2
65|B m m m||bca|-B 2 2
66|C c c m|||-C 2 2c
66|A m a a||cab|-A 2a 2
66|B b m b||bca|-B 2b 2b
67|C m m a|||-C 2a 2
67|C m m b||ba-c|-C 2a 2a
67|A b m m||cab|-A 2b 2b
67|A c m m||-cba|-A 2 2b
67|B m c m||bca|-B 2 2a
67|B m a m||a-cb|-B 2a 2
68|C c c a|1||C 2 2 -1ac
68|C c c a|2||-C 2a 2ac
68|C c c b|1|ba-c|C 2 2 -1ac
68|C c c b|2|ba-c|-C 2a 2c
68|A b a a|1|cab|A 2 2 -1ab
68|A b a a|2|cab|-A 2a 2b
68|A c a a|1|-cba|A 2 2 -1ab
68|A c a a|2|-cba|-A 2ab 2b
68|B b c b|1|bca|B 2 2 -1ab
68|B b c b|2|bca|-B 2ab 2b
68|B b a b|1|a-cb|B 2 2 -1ab
68|B b a b|2|a-cb|-B 2b 2ab
69|F m m m|||-F 2 2
70|F d d d|1||F 2 2 -1d
70|F d d d|2||-F 2uv 2vw
71|I m m m|||-I 2 2
72|I b a m|||-I 2 2c
72|I m c b||cab|-I 2a 2
72|I c m a||bca|-I 2b 2b
73|I b c a|||-I 2b 2c
73|I c a b||ba-c|-I 2a 2b
74|I m m a|||-I 2b 2
74|I m m b||ba-c|-I 2a 2a
74|I b m m||cab|-I 2c 2c
74|I c m m||-cba|-I 2 2b
74|I m c m||bca|-I 2 2a
74|I m a m||a-cb|-I 2c 2
75|P 4|||P 4
76|P 41|||P 4w
77|P 42|||P 4c
78|P 43|||P 4cw
79|I 4|||I 4
80|I 41|||I 4bw
81|P -4|||P -4
82|I -4|||I -4
83|P 4/m|||-P 4
84|P 42/m|||-P 4c
85|P 4/n|1||P 4ab -1ab
85|P 4/n|2||-P 4a
86|P 42/n|1||P 4n -1n
86|P 42/n|2||-P 4bc
87|I 4/m|||-I 4
88|I 41/a|1||I 4bw -1bw
88|I 41/a|2||-I 4ad
89|P 4 2 2|||P 4 2
90|P 4 21 2|||P 4ab 2ab
91|P 41 2 2|||P 4w 2c
92|P 41 21 2|||P 4abw 2nw
93|P 42 2 2|||P 4c 2
94|P 42 21 2|||P 4n 2n
95|P 43 2 2|||P 4cw 2c
96|P 43 21 2|||P 4nw 2abw
97|I 4 2 2|||I 4 2
98|I 41 2 2|||I 4bw 2bw
99|P 4 m m|||P 4 -2
100|P 4 b m|||P 4 -2ab
101|P 42 c m|||P 4c -2c
102|P 42 n m|||P 4n -2n
103|P 4 c c|||P 4 -2c
104|P 4 n c|||P 4 -2n
105|P 42 m c|||P 4c -2
106|P 42 b c|||P 4c -2ab
107|I 4 m m|||I 4 -2
108|I 4 c m|||I 4 -2c
109|I 41 m d|||I 4bw -2
110|I 41 c d|||I 4bw -2c
111|P -4 2 m|||P -4 2
112|P -4 2 c|||P -4 2c
113|P -4 21 m|||P -4 2ab
114|P -4 21 c|||P -4 2n
115|P -4 m 2|||P -4 -2
116|P -4 c 2|||P -4 -2c
117|P -4 b 2|||P -4 -2ab
118|P -4 n 2|||P -4 -2n
119|I -4 m 2|||I -4 -2
120|I -4 c 2|||I -4 -2c
121|I -4 2 m|||I -4 2
122|I -4 2 d|||I -4 2bw
123|P 4/m m m|||-P 4 2
124|P 4/m c c|||-P 4 2c
125|P 4/n b m|1||P 4 2 -1ab
125|P 4/n b m|2||-P 4a 2b
126|P 4/n n c|1||P 4 2 -1n
126|P 4/n n c|2||-P 4a 2bc
127|P 4/m b m|||-P 4 2ab
128|P 4/m n c|||-P 4 2n
129|P 4/n m m|1||P 4ab 2ab -1ab
129|P 4/n m m|2||-P 4a 2a
130|P 4/n c c|1||P 4ab 2n -1ab
130|P 4/n c c|2||-P 4a 2ac
131|P 42/m m c|||-P 4c 2
132|P 42/m c m|||-P 4c 2c
133|P 42/n b c|1||P 4n 2c -1n
133|P 42/n b c|2||-P 4ac 2b
134|P 42/n n m|1||P 4n 2 -1n
134|P 42/n n m|2||-P 4ac 2bc
135|P 42/m b c|||-P 4c 2ab
136|P 42/m n m|||-P 4n 2n
137|P 42/n m c|1||P 4n 2n -1n
137|P 42/n m c|2||-P 4ac 2a
138|P 42/n c m|1||P 4n 2ab -1n
138|P 42/n c m|2||-P 4ac 2ac
139|I 4/m m m|||-I 4 2
140|I 4/m c m|||-I 4 2c
141|I 41/a m d|1||I 4bw 2bw -1bw
141|I 41/a m d|2||-I 4bd 2
142|I 41/a c d|1||I 4bw 2aw -1bw
142|I 41/a c d|2||-I 4bd 2c
143|P 3|||P 3
144|P 31|||P 31
145|P 32|||P 32
146|R 3|H||R 3
146|R 3|R||P 3*
147|P -3|||-P 3
148|R -3|H||-R 3
148|R -3|R||-P 3*
149|P 3 1 2|||P 3 2
150|P 3 2 1|||P 3 2"
151|P 31 1 2|||P 31 2 (0 0 4)
152|P 31 2 1|||P 31 2"
153|P 32 1 2|||P 32 2 (0 0 2)
154|P 32 2 1|||P 32 2"
155|R 3 2|H||R 3 2"
155|R 3 2|R||P 3* 2
156|P 3 m 1|||P 3 -2"
157|P 3 1 m|||P 3 -2
158|P 3 c 1|||P 3 -2"c
159|P 3 1 c|||P 3 -2c
160|R 3 m|H||R 3 -2"
160|R 3 m|R||P 3* -2
161|R 3 c|H||R 3 -2"c
161|R 3 c|R||P 3* -2n
162|P -3 1 m|||-P 3 2
163|P -3 1 c|||-P 3 2c
164|P -3 m 1|||-P 3 2"
165|P -3 c 1|||-P 3 2"c
166|R -3 m|H||-R 3 2"
166|R -3 m|R||-P 3* 2
167|R -3 c|H||-R 3 2"c
167|R -3 c|R||-P 3* 2n
168|P 6|||P 6
169|P 61|||P 61
170|P 65|||P 65
171|P 62|||P 62
172|P 64|||P 64
173|P 63|||P 6c
174|P -6|||P -6
175|P 6/m|||-P 6
176|P 63/m|||-P 6c
177|P 6 2 2|||P 6 2
178|P 61 2 2|||P 61 2 (0 0 5)
179|P 65 2 2|||P 65 2 (0 0 1)
180|P 62 2 2|||P 62 2 (0 0 4)
181|P 64 2 2|||P 64 2 (0 0 2)
182|P 63 2 2|||P 6c 2c
183|P 6 m m|||P 6 -2
184|P 6 c c|||P 6 -2c
185|P 63 c m|||P 6c -2
186|P 63 m c|||P 6c -2c
187|P -6 m 2|||P -6 2
188|P -6 c 2|||P -6c 2
189|P -6 2 m|||P -6 -2
190|P -6 2 c|||P -6c -2c
191|P 6/m m m|||-P 6 2
192|P 6/m c c|||-P 6 2c
193|P 63/m c m|||-P 6c 2
194|P 63/m m c|||-P 6c 2c
195|P 2 3|||P 2 2 3
196|F 2 3|||F 2 2 3
197|I 2 3|||I 2 2 3
198|P 21 3|||P 2ac 2ab 3
199|I 21 3|||I 2b 2c 3
200|P m -3|||-P 2 2 3
201|P n -3|1||P 2 2 3 -1n
201|P n -3|2||-P 2ab 2bc 3
202|F m -3|||-F 2 2 3
203|F d -3|1||F 2 2 3 -1d
203|F d -3|2||-F 2uv 2vw 3
204|I m -3|||-I 2 2 3
205|P a -3|||-P 2ac 2ab 3
206|I a -3|||-I 2b 2c 3
207|P 4 3 2|||P 4 2 3
208|P 42 3 2|||P 4n 2 3
209|F 4 3 2|||F 4 2 3
210|F 41 3 2|||F 4d 2 3
211|I 4 3 2|||I 4 2 3
212|P 43 3 2|||P 4acd 2ab 3
213|P 41 3 2|||P 4bd 2ab 3
214|I 41 3 2|||I 4bd 2c 3
215|P -4 3 m|||P -4 2 3
216|F -4 3 m|||F -4 2 3
217|I -4 3 m|||I -4 2 3
218|P -4 3 n|||P -4n 2 3
219|F -4 3 c|||F -4a 2 3
220|I -4 3 d|||I -4bd 2c 3
221|P m -3 m|||-P 4 2 3
222|P n -3 n|1||P 4 2 3 -1n
222|P n -3 n|2||-P 4a 2bc 3
223|P m -3 n|||-P 4n 2 3
224|P n -3 m|1||P 4n 2 3 -1n
224|P n -3 m|2||-P 4bc 2bc 3
225|F m -3 m|||-F 4 2 3
226|F m -3 c|||-F 4a 2 3
227|F d -3 m|1||F 4d 2 3 -1d
227|F d -3 m|2||-F 4vw 2vw 3
228|F d -3 c|1||F 4d 2 3 -1ad
228|F d -3 c|2||-F 4ud 2vw 3
229|I m -3 m|||-I 4 2 3
230|I a -3 d|||-I 4bd 2c 3
5|I 1 21 1|||I 2yb
5|C 1 21 1|||C 2yb
18|P 21212(a)|||P 2ab 2a
20|C 2 2 21a)|||C 2ac 2
21|C 2 2 2a|||C 2ab 2b
22|F 2 2 2a|||F 2 2c
23|I 2 2 2a|||I 2ab 2bc
94|P 42 21 2a|||P 4bc 2a
197|I 2 3a|||I 2ab 2bc 3
1|A 1|||A 1
1|B 1|||B 1
1|C 1|||C 1
1|F 1|||F 1
1|I 1|||I 1
2|A -1|||-A 1
2|B -1|||-B 1
2|C -1|||-C 1
2|F -1|||-F 1
2|I -1|||-I 1
3|C 1 1 2|||C 2
4|C 1 1 21|||C 2c
12|F 1 2/m 1|||-F 2y
64|A b a m|||-A 2 2ab
89|C 4 2 2|||C 4 2
90|C 4 2 21|||C 4a 2
97|F 4 2 2|||F 4 2
115|C -4 2 m|||C -4 2
117|C -4 2 b|||C -4 2ya
139|F 4/m m m|||-F 4 2
""";
}
