// Writes the placeholder content: the string-table resource (tokens only), mid-grey textures,
// the sprite sheet with its TileSet, the XACT audio files and the Song XNBs.
// Run from the repository root: dotnet run Content/Generate.cs
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;

string content = Here();
string src = Path.Combine(content, "..", "src");
// Writes id ^ 488858395 in base 36, most significant digit first, after an "s". The do-while makes
// 0 give "s0". Example: an id whose XOR gives 37 yields 37 % 36 = 1, then 1, so "s11". The same
// XOR gives the entry's table offset.
Func<int, string> token = id => { int n = id ^ 488858395; string s = ""; do { s = "0123456789abcdefghijklmnopqrstuvwxyz"[n % 36] + s; n /= 36; } while (n > 0); return "s" + s; };

// String table: shared 3-byte key, then one narrow entry per id at offset id ^ 488858395.
// The two entries that the code uses as a format end in the format item their callers need.
var formatItems = new Dictionary<int, string> { [488860122] = "0", [488859359] = " {0}" };
// Collects every literal id passed to ResolveString under src, skipping build output in obj
// folders. Distinct keeps an id used in several places from being written twice, which the overlap
// check below would reject. Sorting by offset lets each entry be checked against the next one.
var ids = Directory.EnumerateFiles(src, "*.cs", SearchOption.AllDirectories)
    .Where(f => !f.Contains($"{Path.DirectorySeparatorChar}obj{Path.DirectorySeparatorChar}"))
    .SelectMany(f => Regex.Matches(File.ReadAllText(f), @"ResolveString\((\d+)\)").Select(m => int.Parse(m.Groups[1].Value)))
    .Distinct().OrderBy(id => id ^ 488858395).ToList();
byte[] key = { 0x5a, 0xc3, 0x17 };
var table = new MemoryStream();
var tw = new BinaryWriter(table);
// Header: the key length as a short XORed with -13500, then the key. That is 5 bytes, so no entry
// offset may fall below 5.
tw.Write((short)(key.Length ^ -13500));
tw.Write(key);
for (int i = 0; i < ids.Count; i++)
{
    int offset = ids[i] ^ 488858395;
    byte[] text = Encoding.ASCII.GetBytes(token(ids[i]) + formatItems.GetValueOrDefault(ids[i], ""));
    // An entry may run up to the next entry's offset; the last one has no upper limit.
    int end = i + 1 < ids.Count ? ids[i + 1] ^ 488858395 : int.MaxValue;
    // Rejects an entry that starts inside the header or the previous entry, or whose 4-byte length
    // word plus text would reach the next entry.
    if (offset < table.Length || offset + 4 + text.Length > end)
        throw new Exception($"entry {ids[i]} does not fit");
    // Growing a MemoryStream with SetLength fills the gap with zero bytes but leaves Position
    // where it was, so Position is then moved by hand.
    table.SetLength(offset);
    table.Position = offset;
    // The length gets its top bit set and is XORed with the entry's own offset and a fixed
    // constant, so equal lengths at different offsets give different words.
    tw.Write((int)(text.Length | 0x80000000) ^ offset ^ 80516983);
    tw.Write(Encrypt(key, text));
}
File.WriteAllBytes(Path.Combine(content, "StringTable.bin"), table.ToArray());

// Textures: name -> size.
var textures = new Dictionary<string, (int W, int H)>
{
    ["MainBackgroundImage"] = (64, 64), ["NullMessageBox"] = (384, 192), ["BigScoreObtainedMessageBox"] = (256, 128),
    ["buttonCancel"] = (40, 40), ["buttonConfirm"] = (40, 40), ["Gui/BTWIntro"] = (320, 180),
    ["Gui/SignUpLogoAlpha"] = (128, 64), ["Gui/overlay_Achievements"] = (48, 48), ["Gui/tutorialArrow"] = (32, 32),
    ["Sprites/level"] = (256, 64), ["Sprites/ready"] = (256, 64), ["Sprites/go"] = (256, 64),
    ["Menus/Upgrade"] = (256, 144), [token(488857752)] = (320, 180), [token(488859977)] = (256, 128),
    [token(488860009)] = (256, 128), [token(488860034)] = (256, 16), [token(488860310)] = (32, 32), [token(488860332)] = (32, 32),
};
foreach (int id in new[] { 488858341, 488857918, 488857938, 488857974, 488857993, 488858022 })
    textures[token(id)] = (256, 144);
// Xnb appends .xnb, so this writes SpriteSheet.png.xnb. Its size matches the 1024 x 512 area the
// packer below assumes.
textures[token(488860651) + "/SpriteSheet.png"] = (1024, 512);
foreach (var (name, (w, h)) in textures)
    Xnb(name, b =>
    {
        // Texture2D payload: surface format 0, width, height, one mip level, then that level's
        // byte count at four bytes per pixel.
        b.Write(0); b.Write(w); b.Write(h); b.Write(1); b.Write(w * h * 4);
        // Written little-endian, 0xff808080 gives the bytes 80 80 80 ff, an opaque grey of 128 in
        // each channel.
        for (int i = 0; i < w * h; i++) b.Write(0xff808080u);
    }, "Microsoft.Xna.Framework.Content.Texture2DReader");

// TileSet: every tile name the code asks for, shelf-packed into the 1024 x 512 sheet.
var tiles = new List<(string Name, int W, int H)>
{
    ("BG_Menu", 256, 144), (token(488859517), 256, 144), ("BG_Set_Blackout", 256, 144),
    (token(488859646), 256, 64), (token(488859618), 256, 64), ("Wheel", 128, 128),
    (token(488859158), 96, 96), (token(488859142), 96, 96), ("MainCharIdle", 64, 96), ("MainCharThrow", 64, 96),
    (token(488859173), 192, 48), (token(488859190), 128, 48),
};
foreach (int id in new[] { 488859488, 488859542, 488859524, 488859562, 488859608, 488859599 }) tiles.Add((token(id), 96, 48));
foreach (int id in new[] { 488859208, 488859261, 488859244, 488859285, 488859313, 488861132, 488861174 }) tiles.Add((token(id), 64, 64));
for (int i = 1; i <= 6; i++) tiles.Add(($"Bomb-model-0{i}", 64, 48));
tiles.AddRange(new[] { ("NiceProgressBar", 48, 48), ("Baloon", 48, 64), ("propeller-spin", 48, 16), ("BG_Birds", 32, 16),
    ("Bomb", 32, 32), (token(488860673), 32, 32), (token(488858570), 32, 32), ("particle_Small", 8, 8) });
Xnb(token(488860651) + "/SpriteSheet", b =>
{
    b.Write("SpriteSheet");
    b.Write(tiles.Count);
    int x = 0, y = 0, row = 0;
    // Shelf packing, tallest first: OrderByDescending is stable, so equal heights keep list order,
    // and a row's height is that of its first tile. Tiles are written in this packed order, not
    // list order. Example: the three 256 x 144 tiles take x 0, 256 and 512, Wheel takes 768, and
    // the first 96 x 96 tile takes 896. The second 96 x 96 tile does not fit, since 992 + 96 >
    // 1024, so it opens a row at y 144.
    foreach (var (name, w, h) in tiles.OrderByDescending(t => t.H))
    {
        if (x + w > 1024) { x = 0; y += row; row = 0; }
        if (y + h > 512) throw new Exception("sheet full");
        b.Write(name); b.Write(x); b.Write(y); b.Write(w); b.Write(h);
        x += w; row = Math.Max(row, h);
    }
}, "FloodedData.TileSetReader, Stubs");

// XACT: settings (categories Global, Default, Music, SFX and the reserved variables), then per
// category a wave bank with one silent 16-bit mono PCM wave and a sound bank with one cue per name.
string[] categories = { "Global", "Default", "Music", "SFX" };
(string, byte, float, float, float)[] variables =
{
    ("OrientationAngle", 13, 0, -180, 180), ("DopplerPitchScalar", 13, 1, 0, 4), ("SpeedOfSound", 9, 343.5f, 0, 1e6f),
    ("ReleaseTime", 13, 0, 0, 80000), ("AttackTime", 13, 0, 0, 80000), ("NumCueInstances", 15, 0, 0, 1024), ("Distance", 13, 0, 0, float.MaxValue),
};
Write(Path.Combine(content, token(488861289)), b =>
{
    // Offsets follow from a 77-byte header, 10 bytes per category and 13 per variable. With four
    // categories and seven variables that gives 77, 117 and 208, and variable names start at 233:
    // 208 plus 25 bytes of NUL-terminated category names.
    int cats = 77, vars = cats + 10 * categories.Length, catNames = vars + 13 * variables.Length;
    int varNames = catNames + categories.Sum(c => c.Length + 1);
    // The header fields written here add up to the 77 bytes assumed for cats; adding or removing a
    // field means changing that value.
    b.Write(Encoding.ASCII.GetBytes("XGSF")); b.Write((ushort)42); b.Write((ushort)42); b.Write((ushort)0); b.Write(0L); b.Write((byte)1);
    b.Write((ushort)categories.Length); b.Write((ushort)variables.Length); b.Write(0); b.Write((ushort)0); b.Write((ushort)0); b.Write((ushort)0);
    b.Write(cats); b.Write(vars); b.Write(0L); b.Write(0L); b.Write(catNames); b.Write(varNames); b.Write(0L); b.Write(0);
    // Each record is 10 bytes, the stride used for vars. Records follow the order of categories,
    // which is the index a sound's category refers to.
    for (int i = 0; i < categories.Length; i++)
    {
        b.Write((byte)255); b.Write(0); b.Write((byte)0); b.Write((ushort)(i == 0 ? 0xffff : 0)); b.Write((byte)180);
        b.Write((byte)(i == 2 ? 3 : 2));
    }
    foreach (var (_, flags, init, min, max) in variables) { b.Write(flags); b.Write(init); b.Write(min); b.Write(max); }
    // Names follow in the same order as their records, each ended by a NUL.
    foreach (string c in categories) b.Write(Encoding.ASCII.GetBytes(c + "\0"));
    foreach (var v in variables) b.Write(Encoding.ASCII.GetBytes(v.Item1 + "\0"));
});
byte[] silence = new byte[4410];
// The middle value is an index into categories (3 is SFX, 2 is Music) and is written into each
// sound of the bank. Music gets no cues.
foreach (var (bank, category, cues) in new[] {
    ("SFX", 3, new[] { "FloorNum", "Game_BigBoom", "Game_Scare", "sfxFireball" }
        .Concat(new[] { 488859993, 488859435, 488858110, 488857626, 488857608 }.Select(token)).ToArray()),
    ("Music", 2, new string[0]) })
{
    Write(Path.Combine(content, bank + ".xwb"), b =>
    {
        b.Write(Encoding.ASCII.GetBytes("WBND")); b.Write(44); b.Write(44);
        // Pairs of offset and length. Bank data starts at 52 (12 bytes of magic and versions plus
        // these 40) and runs 96 bytes. One 24-byte wave entry sits at 148, then two empty
        // segments, then the wave data at 172. Any change to what is written below must be matched
        // here.
        int[] segments = { 52, 96, 148, 24, 0, 0, 0, 0, 172, silence.Length };
        foreach (int s in segments) b.Write(s);
        // Bank data: two ints, the 64-byte name, four ints and a long, 96 bytes in all, as the
        // first segment says.
        b.Write(0); b.Write(1); b.Write(Fixed(bank)); b.Write(24); b.Write(64); b.Write(4); b.Write(0); b.Write(0L);
        // 4410 bytes of 16-bit mono are 2205 samples, and that count is written shifted left by 4.
        // Then comes the packed format word, and the length of the silence set between zero
        // fields, 24 bytes in all.
        b.Write(silence.Length / 2 << 4); b.Write(1 << 2 | 22050 << 5 | 2 << 23 | 1 << 31); b.Write(0); b.Write(silence.Length); b.Write(0); b.Write(0);
        b.Write(silence);
    });
    Write(Path.Combine(content, bank + ".xsb"), b =>
    {
        byte[] names = Encoding.ASCII.GetBytes(string.Concat(cues.Select(c => c + "\0")));
        // A 74-byte header, then the 64-byte bank name, then cue names from 138, then 5 bytes per
        // simple cue and 12 per sound. With the nine SFX cues, the sound records start 45 bytes
        // after the simple cues.
        int cueNames = 74 + 64, simple = cueNames + names.Length, sounds = simple + 5 * cues.Length;
        b.Write(Encoding.ASCII.GetBytes("SDBK")); b.Write((ushort)43); b.Write((ushort)43); b.Write((ushort)0); b.Write(0L); b.Write((byte)1);
        b.Write((ushort)cues.Length); b.Write((ushort)0); b.Write((ushort)0); b.Write((ushort)cues.Length); b.Write((byte)1);
        b.Write((ushort)cues.Length); b.Write((ushort)names.Length); b.Write((ushort)0);
        // The cue and sound offsets are 0 when a bank has no cues, as Music has none. The value 74
        // is where the bank name starts.
        b.Write(cues.Length > 0 ? simple : 0); b.Write(0); b.Write(cueNames); b.Write(0L); b.Write(0); b.Write(74); b.Write(0L); b.Write(cues.Length > 0 ? sounds : 0);
        b.Write(Fixed(bank)); b.Write(names);
        // Cue i points at the i-th 12-byte sound record.
        for (int i = 0; i < cues.Length; i++) { b.Write((byte)0); b.Write(sounds + 12 * i); }
        foreach (string _ in cues)
        {
            // Each sound record is 12 bytes, the stride used above, and carries the bank's
            // category index.
            b.Write((byte)0); b.Write((ushort)category); b.Write((byte)180); b.Write((short)0); b.Write((byte)0); b.Write((ushort)12);
            b.Write((ushort)0); b.Write((byte)0);
        }
    });
}

// Songs: each Song XNB points at the one silent Silence.ogg beside it (10 s; made by oggenc, see README-content.txt).
foreach (string song in new[] { "Simple-Minded", "Connection-To-The-People", "Heroes-For-Hire", "Humanoid" })
    Xnb("Audio/Music/" + song, b => { b.Write("Silence.ogg"); b.Write7BitEncodedInt(2); b.Write(10000); },
        "Microsoft.Xna.Framework.Content.SongReader", "Microsoft.Xna.Framework.Content.Int32Reader");

void Xnb(string name, Action<BinaryWriter> payload, params string[] readers)
{
    var body = new MemoryStream();
    var b = new BinaryWriter(body);
    // XNB body: the number of type readers, each given as its name and version 0, then 0 shared
    // resources. The asset's reader follows as a 1-based index, so 1 is the first reader named. In
    // the Song payloads, index 2 selects Int32Reader for the 10000-millisecond duration.
    b.Write7BitEncodedInt(readers.Length);
    foreach (string reader in readers) { b.Write(reader); b.Write(0); }
    b.Write7BitEncodedInt(0); b.Write7BitEncodedInt(1);
    payload(b);
    Write(Path.Combine(content, name + ".xnb"), w =>
    {
        // The size field counts the whole file: the 4-byte magic with platform letter, version,
        // flags and the 4-byte size itself make 10.
        w.Write(Encoding.ASCII.GetBytes("XNBd")); w.Write((byte)5); w.Write((byte)1); w.Write((int)body.Length + 10); w.Write(body.ToArray());
    });
}

// Creates any missing folder, so names with slashes land in subfolders. The using disposes the
// writer, which flushes the file once write returns.
void Write(string path, Action<BinaryWriter> write)
{
    Directory.CreateDirectory(Path.GetDirectoryName(path)!);
    using var w = new BinaryWriter(File.Create(path));
    write(w);
}

// PadRight never truncates, so a name over 64 characters would lengthen the field and shift every
// offset after it. The bank names here have 3 and 5 characters.
static byte[] Fixed(string name) => Encoding.ASCII.GetBytes(name.PadRight(64, '\0'));

// The inverse of Cipher.Decrypt in src/Cipher.cs.
static byte[] Encrypt(byte[] key, byte[] data)
{
    byte seed = key[1];
    // + binds tighter than ^, so this is (length + 11) ^ (seed + 7), and the starting byte depends
    // on the text length.
    byte previous = (byte)(data.Length + 11 ^ seed + 7);
    uint state = (key[0] | (uint)key[2] << 8) + ((uint)previous << 3);
    ushort bits = 0;
    var result = new byte[data.Length];
    for (int i = 0; i < data.Length; i++)
    {
        // Each generator step on an even index feeds two bytes: the low byte of the state's high
        // half for i, the high byte for i + 1.
        if ((i & 1) == 0)
        {
            state = state * 214013u + 2531011u;
            bits = (ushort)(state >> 16);
        }
        byte mix = (byte)bits;
        bits >>= 8;
        // Parsed as data ^ seed ^ (previous + 3) ^ mix. previous becomes the output byte, so each
        // byte is chained to the encrypted byte before it, which a decryptor reads directly from
        // its input.
        result[i] = (byte)(data[i] ^ seed ^ previous + 3 ^ mix);
        previous = result[i];
    }
    return result;
}

// CallerFilePath is filled in at compile time with this file's path, so content and src are found
// from it whatever the working directory.
static string Here([CallerFilePath] string path = "") => Path.GetDirectoryName(path)!;
