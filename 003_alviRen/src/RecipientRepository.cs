/*
 * Reads recipient data from the SQLite file whose path the caller passes in: one method lists
 * every stored mail address in sorted order, the other fetches the betreff and inhalt columns for
 * one address. Each call opens its own connection and closes it before returning.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace alviRen
{
    class RecipientRepository
    {
        public static List<string> getEmpfaenger(string path)
        {

            using (SQLiteConnection con = new SQLiteConnection("Data Source=" + path))
            {
                SQLiteCommand cmd = new SQLiteCommand(con);
                cmd.CommandText = "SELECT mail FROM empfaenger";
                con.Open();
                SQLiteDataReader reader = cmd.ExecuteReader();
                List<string> empfaenger = new List<string>();
                while (reader.Read())
                {
                    empfaenger.Add(reader.GetString(0));
                }

                con.Close();
                con.Dispose();

                // Sorting happens in memory with the default string comparer, so the query needs
                // no ORDER BY; an empty table yields an empty list.
                empfaenger.Sort();
                return empfaenger;
            }
        }

        public static string[] getEmpfaengerData(string path, string empfaenger) {

            using (SQLiteConnection con = new SQLiteConnection("Data Source=" + path))
            {
                SQLiteCommand cmd = new SQLiteCommand(con);
                cmd.CommandText = @"SELECT betreff, inhalt FROM empfaenger WHERE mail = @empfaenger";
                // The address is bound as a parameter rather than concatenated into the SQL text.
                cmd.Parameters.AddWithValue("@empfaenger", empfaenger);
                con.Open();
                
                SQLiteDataReader reader = cmd.ExecuteReader();
                string[] empfaengerDaten = new string[2];
                // Only the first matching row is read; with no match both array entries stay null.
                if (reader.Read()) {
                    empfaengerDaten[0] = reader.GetString(0);
                    empfaengerDaten[1] = reader.GetString(1);
                }

                con.Close();
                con.Dispose();

                return empfaengerDaten;

            }
        }
    }
}
