/*
 * xUnit tests that drive JsonObject's reading and writing through test copies of Item and Player,
 * plus Values and Empty, and that call JsonMapper directly for token-level reading. Player counts
 * its constructor runs in Built, so the malformed-text theory can check that no Player was created
 * before the FormatException.
 */
using System;
using System.Collections.Generic;
using LitJson;
using Xunit;

namespace LitJson.Tests
{
    public class Item
    {
        public string Name { get; set; }
        public int Count;
    }

    public class Player
    {
        // Not public, so it is not written or read as a member.
        internal static int Built;

        public Player()
        {
            Built++;
            // Note starts as "default" so the reading test can show that a JSON null leaves the
            // constructed value in place.
            Note = "default";
        }

        public string PlayerName { get; set; }
        public int Score { get; set; }
        public double Ratio { get; set; }
        public bool Alive { get; set; }
        public Item Weapon { get; set; }
        public IList<Item> Bag { get; set; }
        public string[] Tags { get; set; }
        public int[] Levels;
        public float[] Speeds;
        public bool[] Flags;
        public long Big;
        public string Note;
    }

    public class Empty
    {
    }

    public class Values
    {
        public string Text;
        public object[] Simple;
        public Empty Nothing;
        public string Missing;
        public IList<Item> Bag;
        public Item[] Gear;
    }

    public class JsonObjectTests
    {
        [Fact]
        public void SerializeObjectWritesPlayer()
        {
            Player player = new Player
            {
                PlayerName = "Ann", Score = 12, Ratio = 0.5, Alive = true,
                Weapon = new Item { Name = "Sword", Count = 1 },
                Bag = new List<Item> { new Item { Name = "Potion", Count = 3 }, new Item { Name = "Key", Count = 1 } },
                Tags = new[] { "a", "b" },
                Levels = new[] { 1, 2 }, Speeds = new[] { 1.5f }, Flags = new[] { true, false },
                Big = 9007199254740993, Note = null
            };
            // Properties come first with lower-case-first keys, then fields under their own names.
            // Int, double, bool and long members are written as quoted strings, while elements of
            // arrays are written as bare JSON numbers and bools.
            Assert.Equal("{\"playerName\":\"Ann\",\"score\":\"12\",\"ratio\":\"0.5\",\"alive\":\"True\","
                + "\"weapon\":{\"name\":\"Sword\",\"Count\":\"1\"},\"bag\":[{\"name\":\"Potion\",\"Count\":\"3\"},"
                + "{\"name\":\"Key\",\"Count\":\"1\"}],\"tags\":[\"a\",\"b\"],\"Levels\":[1,2],\"Speeds\":[1.5],"
                + "\"Flags\":[true,false],\"Big\":\"9007199254740993\",\"Note\":null}",
                JsonObject.SerializeObject(player));

            player.Bag = new List<Item>();
            player.Tags = null;
            // An empty list is written as [] and a null array as null.
            Assert.Contains("\"bag\":[],\"tags\":null", JsonObject.SerializeObject(player));
            // The anonymous type's property Ids is written as "ids", and its list of int as bare
            // numbers.
            Assert.Equal("{\"ids\":[1]}", JsonObject.SerializeObject(new { Ids = new List<int> { 1 } }));
        }

        [Fact]
        public void ReflectionObjectReadsPlayer()
        {
            // The text mixes escapes, an exponent number, a quoted Count, an Item without Count
            // and an unknown nested key that must be skipped.
            Player player = JsonObject.ReflectionObject<Player>(
                "{\"playerName\":\"Ann \\\"A\\\" \\u00e9\\\\\",\"score\":12,\"ratio\":-1.25e2,\"alive\":true,"
                + "\"weapon\":{\"name\":\"Sword\",\"Count\":\"1\"},\"bag\":[{\"name\":\"Potion\",\"Count\":3},{\"name\":\"Key\"}],"
                + "\"tags\":[\"x\",\"y\"],\"Levels\":[1,2,3],\"Speeds\":[1.5,2],\"Flags\":[true,false],"
                + "\"Big\":9007199254740993,\"Note\":null,\"unknown\":{\"a\":[1,{},[]]}}");
            Assert.Equal("Ann \"A\" \u00e9\\", player.PlayerName);
            Assert.Equal(12, player.Score);
            // -1.25e2 is not integral, so Lexer yields a double, -125.
            Assert.Equal(-125, player.Ratio);
            Assert.True(player.Alive);
            // 9007199254740993 is integral and is kept as a long, so it reads back exactly.
            Assert.Equal(9007199254740993, player.Big);
            Assert.Equal("Sword", player.Weapon.Name);
            Assert.Equal(1, player.Weapon.Count);
            Assert.Equal(new[] { "Potion/3", "Key/0" },
                Array.ConvertAll((Item[])player.Bag, i => i.Name + "/" + i.Count));
            Assert.Equal(new[] { "x", "y" }, player.Tags);
            Assert.Equal(new[] { 1, 2, 3 }, player.Levels);
            Assert.Equal(new[] { 1.5f, 2f }, player.Speeds);
            Assert.Equal(new[] { true, false }, player.Flags);
            // "Note":null in the text leaves the constructor's value.
            Assert.Equal("default", player.Note);
        }

        [Fact]
        public void WritingEscapesSimpleValuesNullAndEmptyNode()
        {
            // Holds a quote, a backslash followed by the letter t, a real tab, a newline, the
            // control character U+0001, and two non-ASCII characters.
            string text = "q\"b\\t\tn\n\u0001 \u00e9\u4e2d";
            Values values = new Values
            {
                Text = text,
                Simple = new object[] { "s", true, false, 6.5f },
                Nothing = new Empty(),
                Bag = new List<Item> { null },
                Gear = new[] { new Item { Count = 2 } }
            };
            string json = JsonObject.SerializeObject(values);
            // U+0001 is written as a four-digit lower-case hex escape, while the non-ASCII
            // characters are written as they are; the Empty object gives {}, and unset members
            // give null.
            Assert.Equal("{\"Text\":\"q\\\"b\\\\t\\tn\\n\\u0001 \u00e9\u4e2d\","
                + "\"Simple\":[\"s\",true,false,6.5],\"Nothing\":{},\"Missing\":null,"
                + "\"Bag\":[null],\"Gear\":[{\"name\":null,\"Count\":\"2\"}]}", json);
            // Reading the written text back must restore the escaped string and the null list
            // entry.
            Values read = JsonObject.ReflectionObject<Values>(json);
            Assert.Equal(text, read.Text);
            Assert.Null(read.Bag[0]);
            Assert.Equal(2, read.Gear[0].Count);
        }

        [Fact]
        public void TokensReadEscapesNumbersAndLiterals()
        {
            JsonData data = JsonMapper.ToObject(
                " [\"\\\"\\\\\\/\\b\\f\\n\\r\\t\\u00E9\\ud83d\\ude00\",\r\n\t-0.5e+1, 1E2, 25e-1, 0, -12, true, false, null, {}, []] ");
            Assert.Equal("\"\\/\b\f\n\r\t\u00e9\U0001F600", data[0].ToString());
            // -0.5e+1, 1E2 and 25e-1 are read as doubles and print as -5, 100 and 2.5; bools print
            // as True and False.
            Assert.Equal(new[] { "-5", "100", "2.5", "0", "-12", "True", "False" }, Array.ConvertAll(
                new[] { data[1], data[2], data[3], data[4], data[5], data[6], data[7] }, d => d.ToString()));
            Assert.Null(data[8]);
            Assert.True(data[9].IsObject);
            Assert.True(data[10].IsArray);
        }

        [Theory]
        [InlineData("{\"playerName\":\"Ann\"")]
        [InlineData("{\"playerName\" \"Ann\"}")]
        [InlineData("{\"score\":tru}")]
        [InlineData("{\"Levels\":[1,2}")]
        [InlineData("{} x")]
        [InlineData("{\"playerName\":\"\\q\"}")]
        [InlineData("")]
        [InlineData("{\"playerName\":\"Ann}")]
        [InlineData("{\"playerName\":\"\\u00g9\"}")]
        [InlineData("{\"Levels\":[01]}")]
        [InlineData("{\"Levels\":[-]}")]
        [InlineData("{\"ratio\":1.}")]
        [InlineData("{\"ratio\":1e}")]
        [InlineData("{1:2}")]
        [InlineData("{} {}")]
        public void MalformedTextThrowsBeforeAnyObjectIsBuilt(string json)
        {
            int built = Player.Built;
            FormatException error = Assert.Throws<FormatException>(() => JsonObject.ReflectionObject<Player>(json));
            Assert.Contains("position", error.Message);
            // An unchanged count means the error came from parsing, before any Player was
            // constructed.
            Assert.Equal(built, Player.Built);
        }
    }
}
