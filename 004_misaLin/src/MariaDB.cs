/*
 * Runs SQL against a MariaDB or MySQL server through eight query connections and one separate
 * command connection, all built from one connection string. openConnection opens the eight query
 * connections and attaches a handler that reopens any of them reported Broken. findRows runs a
 * query on the first connection and, on each failure, falls through to the next in turn, closing
 * some earlier connections along the way. If the eighth also fails, it closes all eight, clears
 * the pools, calls email.setup and throws. readField and search build on findRows, while execute
 * opens connex for each command, retries once and closes it again.
 */
using MySqlConnector;
using System;
using System.Buffers.Text;
using System.Data;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace misaLin
{
    public class MariaDB
    {
        /// <summary>
        /// First of the eight query connections that findRows tries in order. MySqlConnector allows
        /// one open reader per connection, so a reader a caller leaves open makes the next findRows
        /// fail on this connection and move on to conn2.
        /// </summary>
        private MySqlConnection conn;
        private MySqlConnection conn2;
        private MySqlConnection conn3;
        private MySqlConnection conn4;
        private MySqlConnection conn5;
        private MySqlConnection conn6;
        private MySqlConnection conn7;
        private MySqlConnection conn8;
        /// <summary>
        /// Serves only non-query commands in execute, kept apart from the reader connections so an
        /// open reader cannot block a write.
        /// </summary>
        private MySqlConnection connex;

        private string connString;

        public MariaDB(string host, int port, string database, string username, string password)
        {
            // Values are joined without escaping, so none of them may contain ';' or '=' without
            // changing the parsed keys.
            this.connString = "Server=" + host + ";Database=" + database + ";port=" + port + ";User Id=" + username + ";password=" + password;
            // The constructors do not open anything yet. If one throws, the error is only written
            // to the console, and that field and every later one stay null.
            try
            {
                this.conn = new MySqlConnection(this.connString);
                this.conn2 = new MySqlConnection(this.connString);
                this.conn3 = new MySqlConnection(this.connString);
                this.conn4 = new MySqlConnection(this.connString);
                this.conn5 = new MySqlConnection(this.connString);
                this.conn6 = new MySqlConnection(this.connString);
                this.conn7 = new MySqlConnection(this.connString);
                this.conn8 = new MySqlConnection(this.connString);
                this.connex = new MySqlConnection(this.connString);
            }
            catch (TypeInitializationException ex) { Console.Write("Kein Monitoring System gefunden: " + ex.ToString()); }
            catch (Exception ex) { Console.Write("Verbindung mit Datenbank fehlgeschlagen"); }
        }

        /// <summary>
        /// Attached to all nine connections by openConnection. A failed reopen is swallowed, and
        /// the connection is left for findRows to skip past.
        /// </summary>
        private void Conn_StateChange(object sender, StateChangeEventArgs e)
        {
            MySqlConnection conn = (MySqlConnection)sender;
            // Only a broken connection is reopened here. A connection closed on purpose stays
            // closed until findRows opens it again.
            if (e.CurrentState == ConnectionState.Broken) { try { conn.Close(); conn.Open(); } catch (Exception) { } }
        }

        /// <summary>
        /// Only the Closed state triggers an open; Open or Broken connections are left as they are.
        /// A failed open is swallowed, so the command on that connection fails and findRows falls
        /// through to the next.
        /// </summary>
        private void openIfClosed(MySqlConnection c)
        {
            if (c.State == ConnectionState.Closed) { try { c.Open(); } catch (Exception) { } }
        }

        private void Conn_StateChange_4(object sender, StateChangeEventArgs e)
        {
            MySqlConnection conn = (MySqlConnection)sender;
            if (e.CurrentState != ConnectionState.Open || !(e.CurrentState == ConnectionState.Connecting)) { this.conn.Close(); this.conn2.Close(); this.conn.Open(); this.conn2.Open(); }
        }

        /// <summary>
        /// All eight opens must succeed before any handler is attached. If one throws, no handlers
        /// are added and the error is rethrown as a new exception, except a
        /// TypeInitializationException, which returns false.
        /// </summary>
        public bool openConnection()
        {
            try
            {
                this.conn.Open();
                this.conn2.Open();
                this.conn3.Open();
                this.conn4.Open();
                this.conn5.Open();
                this.conn6.Open();
                this.conn7.Open();
                this.conn8.Open();

                this.conn.StateChange += new StateChangeEventHandler(Conn_StateChange);
                this.conn2.StateChange += new StateChangeEventHandler(Conn_StateChange);
                this.conn3.StateChange += new StateChangeEventHandler(Conn_StateChange);
                this.conn4.StateChange += new StateChangeEventHandler(Conn_StateChange);
                this.conn5.StateChange += new StateChangeEventHandler(Conn_StateChange);
                this.conn6.StateChange += new StateChangeEventHandler(Conn_StateChange);
                this.conn7.StateChange += new StateChangeEventHandler(Conn_StateChange);
                this.conn8.StateChange += new StateChangeEventHandler(Conn_StateChange);
                // connex gets the handler too; execute opens it for each command and closes it
                // afterwards.
                this.connex.StateChange += new StateChangeEventHandler(Conn_StateChange);
            }
            catch (TypeInitializationException ex) { Console.Write("Kein Monitoring System gefunden: " + ex.ToString()); return false; }
            catch (Exception ex) { Console.Write("Fehler bei der Verbindung mit der Datenbank: " + ex.ToString()); throw new Exception("Abbruch: Kann keine Verbindung mit der Datenbank herstellen"); }
            // Success is judged from conn2 alone.
            if (this.conn2.State == ConnectionState.Open) return true; else return false;
        }

        /// <summary>
        /// Returns the first column of the first row as text, or "Empty". For example, a query with
        /// no rows returns "Empty". A NULL first column makes GetString and GetInt32 both throw,
        /// and the outer catch also leaves "Empty".
        /// </summary>
        public string readField(string sql)
        {
            string erg = "Empty";
            try
            {
                using (MySqlDataReader rdr = findRows(sql))
                {
                    if (rdr.HasRows)
                    {
                        rdr.Read();
                        // A column that GetString rejects is read again as a 32-bit integer and
                        // turned into text.
                        try { erg = rdr.GetString(0); } catch (Exception e) { erg = "" + rdr.GetInt32(0); }
                    }
                    rdr.Close();
                }
            }
            catch (Exception e) { Console.Write("Monitoring 118: " + e); }
            return erg;
        }


        /// <summary>
        /// Public entry point: always allows one retry.
        /// </summary>
        public void execute(string sql) { execute(sql, true); }

        private void execute(string sql, bool retry)
        {
            // Open errors, such as an already-open connection, are ignored here so that the
            // command itself reports any real failure.
            try { this.connex.Open(); }
            catch (Exception e) { }
            using (var cmd = new MySqlCommand(sql, connex))
            {
                try { cmd.ExecuteNonQuery(); }
                catch (Exception e)
                {
                    Console.Write("Fehler beim Ausführen des SQL-Befehls: " + sql + " mit: " + e.Message.ToString());
                    if (retry)
                    {
                        try { this.connex.Close(); }
                        catch { }
                        // The retry closes connex first and passes false, so at most two attempts
                        // are made. The nested call opens and closes connex itself.
                        execute(sql, false);
                    }
                }
            }
            this.connex.Close();
        }

        /// <summary>
        /// False covers both an empty result and any failure in findRows, including its final
        /// exception after all eight connections fail.
        /// </summary>
        public bool search(string sql)
        {
            try
            {
                using (MySqlDataReader rdr = findRows(sql))
                {
                    bool erg = rdr.HasRows;
                    rdr.Close();
                    if (erg)  return true; 
                    else return false;
                }
            }
            catch (Exception e) { Console.Write("Fehler: " + e); return false; }
        }

        /// <summary>
        /// The decimal digits of nr pick which of the first four connections to close. For example,
        /// 123 closes conn, conn2 and conn3, and 1234 closes all four. The digits 5 to 9 and 0 are
        /// ignored. Closing is not a Broken state, so the handler does not reopen them; the next
        /// findRows does.
        /// </summary>
        public void resetConnections(int nr)
        {
            Console.Write("Resetting Database Connections");
            if (nr.ToString().Contains("1")) { this.conn.Close(); }
            if (nr.ToString().Contains("2")) { this.conn2.Close(); }
            if (nr.ToString().Contains("3")) { this.conn3.Close(); }
            if (nr.ToString().Contains("4")) { this.conn4.Close(); }
        }

        /// <summary>
        /// Closes all eight query connections but not connex, clears every MySqlConnector pool,
        /// then calls email.setup.
        /// </summary>
        public void resetConnections()
        {
            Console.Write("Resetting Database Connections");
            this.conn.Close();
            this.conn2.Close();
            this.conn3.Close();
            this.conn4.Close();
            this.conn5.Close();
            this.conn6.Close();
            this.conn7.Close();
            this.conn8.Close();
            MySqlConnection.ClearAllPools();
            email.setup();
        }

        /// <summary>
        /// The caller owns the returned reader and must close or dispose it, as readField and
        /// search do with using. Any closed connection is opened first, so connections shut by
        /// earlier resets are back in use.
        /// </summary>
        public MySqlDataReader findRows(string sql)
        {
            // The array's order is also the fallback order used below.
            foreach (MySqlConnection c in new[] { this.conn, this.conn2, this.conn3, this.conn4, this.conn5, this.conn6, this.conn7, this.conn8 }) openIfClosed(c);
            try
            {
                MySqlCommand cmd = new MySqlCommand(sql, this.conn);
                MySqlDataReader rdr = cmd.ExecuteReader();
                return rdr;
            }
            catch (Exception e)
            {
                try
                {
                    Console.Write("DB: Versuche 2. Verbindung");
                    var cmd2 = new MySqlCommand(sql, this.conn2);
                    return cmd2.ExecuteReader();
                }
                catch
                {
                    try
                    {
                        Console.Write("DB: Versuche 3. Verbindung");
                        MySqlCommand cmd = new MySqlCommand(sql, this.conn3);
                        MySqlDataReader rdr = cmd.ExecuteReader();
                        return rdr;
                    }
                    catch (Exception)
                    {
                        try
                        {
                            Console.Write("DB: Versuche 4. Verbindung");
                            var cmd = new MySqlCommand(sql, this.conn4);
                            return cmd.ExecuteReader();
                        }
                        catch (Exception)
                        {
                            try
                            {
                                Console.Write("DB: Versuche 5. Verbindung");
                                MySqlCommand cmd = new MySqlCommand(sql, this.conn5);
                                MySqlDataReader rdr = cmd.ExecuteReader();
                                return rdr;
                            }
                            catch (Exception)
                            {
                                try
                                {
                                    Console.Write("DB: Versuche 6. Verbindung");
                                    var cmd = new MySqlCommand(sql, this.conn6);
                                    // conn through conn3 are closed after the command is built but
                                    // before it runs on conn6, so the next call reopens them via
                                    // openIfClosed.
                                    resetConnections(123);
                                    return cmd.ExecuteReader();
                                }
                                catch
                                {
                                    try
                                    {
                                        Console.Write("DB: Versuche 7. Verbindung");
                                        MySqlCommand cmd = new MySqlCommand(sql, this.conn7);
                                        MySqlDataReader rdr = cmd.ExecuteReader();
                                        return rdr;
                                    }
                                    catch (Exception)
                                    {
                                        try
                                        {
                                            Console.Write("DB: Versuche 8. Verbindung");
                                            var cmd = new MySqlCommand(sql, this.conn8);
                                            // Same pattern as the conn6 step, widened to the first
                                            // four connections.
                                            resetConnections(1234);
                                            return cmd.ExecuteReader();
                                        }
                                        catch
                                        {
                                            // After all eight attempts fail, every query
                                            // connection is closed and the pools are cleared. The
                                            // thrown exception carries none of the underlying
                                            // errors.
                                            resetConnections();
                                            throw new Exception("Fehler bei der Verbindung mit der Datenbank");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
