/*
 * Defines the Item and Player shapes that JsonObject maps JSON onto, and a console entry point
 * that runs one read and one write through them.
 */
using System;
using System.Collections.Generic;
using LitJson;

namespace Example
{
    public class Item
    {
        public string Name { get; set; }
        public int Count;
    }

    public class Player
    {
        public string PlayerName { get; set; }
        public int Score { get; set; }
        public Item Weapon { get; set; }
        public IList<Item> Bag { get; set; }
        public int[] Levels;
    }

    /// <summary>
    /// Reads the JSON text given as the first argument, or a sample, into a Player, prints each
    /// value read, then writes the player back as JSON.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // In the sample, keys for properties start lower case, while the public fields Count
            // and Levels keep their own names; the tests expect members to be named this way in
            // JSON.
            string json = args.Length > 0 ? args[0]
                : "{\"playerName\":\"Ann\",\"score\":12,\"weapon\":{\"name\":\"Sword\",\"Count\":1},"
                + "\"bag\":[{\"name\":\"Potion\",\"Count\":3}],\"Levels\":[1,2]}";
            Player player = JsonObject.ReflectionObject<Player>(json);
            Console.WriteLine("PlayerName: " + player.PlayerName);
            Console.WriteLine("Score: " + player.Score);
            if (player.Weapon != null)
                Console.WriteLine("Weapon: " + player.Weapon.Name + " x" + player.Weapon.Count);
            // Weapon, Bag and Levels may be null if the text lacks them, so Weapon is checked and
            // the loops fall back to empty arrays.
            foreach (Item item in player.Bag ?? new Item[0])
                Console.WriteLine("Bag: " + item.Name + " x" + item.Count);
            foreach (int level in player.Levels ?? new int[0])
                Console.WriteLine("Level: " + level);
            Console.WriteLine(JsonObject.SerializeObject(player));
        }
    }
}
