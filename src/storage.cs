/*
 * Wraps the app's SQLite database file, with one method for each operation on its tables. Every
 * public method first calls create_database, which opens a fresh connection to the file in the
 * personal folder and creates any missing table. The method then runs its query or write on that
 * connection and closes it. Writes report a status string such as "inserted" or the SQLite error
 * text, and reads return the rows, or null when the query throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using System.IO;
using prilerel.model;

namespace prilerel
{
    public class storage
    {
        /// <summary>
        /// File name of the database, placed under Environment.SpecialFolder.Personal by
        /// create_database.
        /// </summary>
        const string database_name = "tortalixdb2.db";
        /// <summary>
        /// Replaced on each create_database call, so every public method works on a connection it
        /// opened itself.
        /// </summary>
        SQLiteConnection connection { get; set; }
        string path { get; set; }


        public storage()
        {

        }
        /// <summary>
        /// The connection is opened before the try block, so a failure to open the file reaches the
        /// caller. Errors from table creation are swallowed, and the connection stays open for the
        /// caller's operation. CreateTable only creates a table that is missing and adds missing
        /// columns; it does not drop or clear existing rows, which is why every call can repeat it.
        /// </summary>
        public void create_database()
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            path = Path.Combine(folder, database_name);
            connection = new SQLiteConnection(path);
            try
            {
                // Each class maps to a table of its own name, so myfollower rows live apart from
                // followers rows even though the class inherits from it.
                connection.CreateTable<Post>();
                connection.CreateTable<user>();
                connection.CreateTable<followers>();
                connection.CreateTable<contact>();
                connection.CreateTable<chat>();
                connection.CreateTable<model.cookies>();
                connection.CreateTable<myfollower>();
            }
            catch(SQLiteException ex)
            {
                
            }
            catch(Exception ex)
            {
                
            }
        }
        /// <summary>
        /// Returns the first cookie row, or null when the table is empty or the query throws.
        /// </summary>
        public model.cookies get_cookie()
        {
            create_database();
            try
            {
                List<model.cookies> c = connection.Query<cookies>("select * from cookies");
                connection.Close();
                return c.FirstOrDefault();
            }
            catch(Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// The stored cookie rows are replaced, so get_cookie returns the newest cookie.
        /// </summary>
        public string insert_cookies(cookies c)
        {
            try
            {
                create_database();
                // If Insert fails after DeleteAll, the table is left empty and "failed" is
                // returned.
                connection.DeleteAll<cookies>();
                connection.Insert(c);
                connection.Close();
                return "success";
            }
            catch(Exception ex)
            {
                return "failed";
            }
        }
        /// <summary>
        /// InsertOrReplace matches on the primary key id, so a second call with the same id
        /// overwrites the earlier row; both cases return "inserted".
        /// </summary>
        public string insert_temple(followers t)
        {
            create_database();
            try
            {
                connection.CreateTable<followers>();
                connection.InsertOrReplace(t);
                connection.Close();
                return "inserted";
            }
            catch(Exception ex)
            {
                return "failed to insert";
            }
        }
        /// <summary>
        /// C# picks this overload when the argument's compile-time type is myfollower; it writes to
        /// the myfollower table.
        /// </summary>
        public string insert_temple(myfollower t)
        {
            create_database();
            try
            {
                connection.CreateTable<myfollower>();
                connection.InsertOrReplace(t);
                connection.Close();
                return "inserted";
            }
            catch (Exception ex)
            {
                return "failed to insert";
            }
        }
        /// <summary>
        /// Returns an empty list when the table has no rows, and null only when the query throws.
        /// </summary>
        public List<followers> get_temples()
        {
            create_database();
            try
            {
                connection.CreateTable<followers>();
                string query = "select * from followers ";
                List<followers> t = connection.Query<followers>(query);
                connection.Close();
                return t;
            }
            catch(Exception ex)
            {
                return null;
            }

        }
        /// <summary>
        /// Reads through Table&lt;T&gt;() instead of SQL text, with the same empty-list and null
        /// results as get_temples.
        /// </summary>
        public List<myfollower> get_temples2()
        {
            create_database();
            try
            {
                connection.CreateTable<myfollower>();
                List<myfollower> t = connection.Table<myfollower>().ToList();
                connection.Close();
                return t;
            }
            catch (Exception ex)
            {
                return null;
            }

        }
        /// <summary>
        /// Uses InsertOrReplace like insert_temple, so an id not yet stored is added rather than
        /// ignored.
        /// </summary>
        public string update_temples(followers t)
        {
            create_database();
            try
            {
                connection.CreateTable<followers>();
                connection.InsertOrReplace(t);
                connection.Close();
                return "updated";
            }
            catch(Exception ex)
            {
                return "failed to update";
            }
        }
        /// <summary>
        /// Update matches on id and changes nothing when no row has it, yet still returns
        /// "updated".
        /// </summary>
        public string update_mytemples(myfollower t)
        {
            create_database();
            try
            {
                connection.CreateTable<myfollower>();
                connection.Update(t);
                connection.Close();
                return "updated";
            }
            catch (Exception ex)
            {
                return "failed to update";
            }
        }
        /// <summary>
        /// Reports success as "inserted", not "updated". Only SQLiteException is caught and turned
        /// into its message; other exceptions reach the caller.
        /// </summary>
        public string update_contact(contact c)
        {
            create_database();
            try
            {
                connection.CreateTable<contact>();
                connection.Update(c);
                connection.Close();
                return "inserted";
            }
            catch(SQLiteException ex)
            {
                return ex.Message;
            }
        }
        public string insert_contact(contact c)
        {
            create_database();
            try
            {
                connection.CreateTable<contact>();
                connection.InsertOrReplace(c);
                connection.Close();
                return "inserted";
            }
            catch (SQLiteException ex)
            {
                return ex.Message;
            }
        }
        /// <summary>
        /// The id is bound to the ? placeholder rather than joined into the SQL text. Returns null
        /// when no row matches or a SQLiteException occurs.
        /// </summary>
        public contact getContact(string id)
        {
            create_database();
            try
            {
                connection.CreateTable<contact>();
                SQLiteCommand command = new SQLiteCommand(connection)
                {
                    CommandText="select * from contact where id=?"
                };
                command.Bind(id);
                contact c = command.ExecuteQuery<contact>().FirstOrDefault();
                connection.Close();
                return c;
            }
            catch (SQLiteException ex)
            {
                connection.Close();
                return null;
            }
        }
        /// <summary>
        /// Plain Insert: a follower whose id is already stored breaks the primary key, and the
        /// SQLite error text is returned instead of "inserted".
        /// </summary>
        public string insert_follower(followers f)
        {
            create_database();
            try
            {
                connection.CreateTable<followers>();
                connection.Insert(f);
                connection.Close();
                return "inserted";
            }
            catch (SQLiteException ex)
            {
                connection.Close();
                return ex.Message;
            }
        }
        /// <summary>
        /// Returns the same rows as get_temples, read through an SQLiteCommand.
        /// </summary>
        public List<followers> getFollowers()
        {
            create_database();
            try
            {
                connection.CreateTable<followers>();
                SQLiteCommand command = new SQLiteCommand(connection)
                {
                    CommandText = "select * from followers "
                };
                
                List<followers> f = command.ExecuteQuery<followers>();
                connection.Close();
                return f;
            }
            catch (SQLiteException ex)
            {
                connection.Close();
                return null;
            }
        }
        /// <summary>
        /// Updates by primary key; a follower not yet stored is left unwritten.
        /// </summary>
        public string update_follower(followers f)
        {
            create_database();
            try
            {
                connection.CreateTable<followers>();
                connection.Update(f);
                connection.Close();
                return "updated";
            }
            catch (SQLiteException ex)
            {
                connection.Close();
                return ex.Message;
            }
        }
        /// <summary>
        /// This overload takes a myfollower, so the update targets the myfollower table.
        /// </summary>
        public string update_follower(myfollower f)
        {
            create_database();
            try
            {
                connection.CreateTable<myfollower>();
                connection.Update(f);
                connection.Close();
                return "updated";
            }
            catch (SQLiteException ex)
            {
                connection.Close();
                return ex.Message;
            }
        }

        /// <summary>
        /// Does not call CreateTable itself; it relies on create_database having created the Post
        /// table.
        /// </summary>
        public string insertPost(Post post)
        {
            create_database();
            try
            {
                connection.Insert(post);
                connection.Close();
                return "inserted";

            }
            catch (SQLiteException ex)
            {
                connection.Close();
                return ex.Message;
            }
        }
        public List<Post> select_all_Post()
        {
            create_database();
            try
            {
                SQLiteCommand command = new SQLiteCommand(connection)
                {
                    CommandText = "select * from Post"
                };
                List<Post> post = command.ExecuteQuery<Post>();
                connection.Close();
                return post;
            }
            catch (SQLiteException ex)
            {
                connection.Close();
                return null;
            }
        }
        /// <summary>
        /// The id is appended to the SQL text; for id 42 the query is "select * from Post where
        /// post_id=42". Since id is an int, only digits and a minus sign can appear. Returns null
        /// when no post matches.
        /// </summary>
        public Post select_Post(int id)
        {
            create_database();
            try
            {
                SQLiteCommand command = new SQLiteCommand(connection)
                {
                    CommandText = "select * from Post where post_id=" + id.ToString()
                };
                Post post=command.ExecuteQuery<Post>().FirstOrDefault();
                connection.Close();
                return post;
            }
            catch (SQLiteException ex)
            {
                connection.Close();
                return null;
            }
        }
        /// <summary>
        /// Updates by primary key and returns "updated" even when no row matched.
        /// </summary>
        public string update_post(Post post)
        {
            create_database();
            try
            {
                connection.Update(post);
                connection.Close();
                return "updated";
            }
            catch(SQLiteException ex)
            {
                connection.Close();
                return ex.Message;
            }
        }
        /// <summary>
        /// Writes over the user row with the same primary key; the SQLite error text is returned on
        /// failure.
        /// </summary>
        public string update_user(user post)
        {
            create_database();
            try
            {
                connection.Update(post);
                connection.Close();
                return "updated";
            }
            catch (SQLiteException ex)
            {
                connection.Close();
                return ex.Message;
            }
        }
        /// <summary>
        /// Deletes each post on its own, counts successes in y and SQLiteException failures in n,
        /// and returns them as "y,n": three posts with one failing give "2,1". A post with no
        /// stored row counts as a success, since Delete raises no error for it.
        /// </summary>
        public string delete(List<Post> posts)
        {
            create_database();
            int y = 0;
            int n = 0;
            foreach(Post post in posts)
            {
                try
                {
                    connection.Delete(post);
                    y++;
                }
                catch (SQLiteException ex)
                {
                    n++;
                }
            }
            connection.Close();
            return y.ToString() + "," + n.ToString();
        }
        /// <summary>
        /// Clears the user, contact, followers and chat tables; Post, cookies and myfollower rows
        /// are kept. The first failing delete stops the rest.
        /// </summary>
        public string deleteAll()
        {
            create_database();
            try
            {
                connection.DeleteAll<user>();
                connection.DeleteAll<contact>();
                connection.DeleteAll<followers>();
                connection.DeleteAll<chat>();
                connection.Close();
                return "deleted";
            }
            catch (SQLiteException ex)
            {
                connection.Close();
                return ex.Message;
            }
        }
        /// <summary>
        /// Plain Insert, so a second user with the same id is refused and its error text returned.
        /// </summary>
        public string insertUser(user users)
        {
            create_database();
            try
            {
                connection.CreateTable<user>();
                connection.Insert(users);
                connection.Close();
                return "inserted";
            }
            catch (SQLiteException ex)
            {
                connection.Close();
                return ex.Message;
            }
        }
        /// <summary>
        /// Returns the first stored user or null; MainActivity uses a non-null result to open home
        /// instead of login. With no ORDER BY, SQLite decides which row comes first when more than
        /// one exists.
        /// </summary>
        public user getUser()
        {
            create_database();
            try
            {
                connection.CreateTable<user>();
                SQLiteCommand command = new SQLiteCommand(connection)
                {
                    CommandText = "select * from user"
                };
                user post = command.ExecuteQuery<user>().FirstOrDefault();
                connection.Close();
                return post;
            }
            catch (SQLiteException ex)
            {
                connection.Close();
                return null;
            }
        }
        /// <summary>
        /// InsertOrReplace keeps one row per chat id; a repeated id overwrites the stored message.
        /// </summary>
        public string insert_chat(chat s)
        {
            create_database();
            try
            {
                connection.CreateTable<chat>();
                connection.InsertOrReplace(s);
                connection.Close();
                return "inserted";
            }
            catch (SQLiteException ex)
            {
                connection.Close();
                return ex.Message;
            }
        }
        /// <summary>
        /// Returns every chat row across all contacts.
        /// </summary>
        public List<chat> get_chats()
        {
            create_database();
            try
            {
                connection.CreateTable<chat>();
                SQLiteCommand command = new SQLiteCommand(connection)
                {
                    CommandText = "select * from chat"
                };
                List<chat> chats = command.ExecuteQuery<chat>();
                connection.Close();
                return chats;
            }
            catch (SQLiteException ex)
            {
                connection.Close();
                return null;
            }
        }
        /// <summary>
        /// The number is appended to the SQL text: for id 7 the query is "select * from chat where
        /// contactID=7", compared against the string column contactID.
        /// </summary>
        public List<chat> get_chats(int id)
        {
            create_database();
            try
            {
                connection.CreateTable<chat>();
                SQLiteCommand command = new SQLiteCommand(connection)
                {
                    CommandText = "select * from chat where contactID="+id.ToString()
                };
                List<chat> chats = command.ExecuteQuery<chat>();
                connection.Close();
                return chats;
            }
            catch (SQLiteException ex)
            {
                connection.Close();
                return null;
            }
        }
        /// <summary>
        /// Updates by primary key id; a chat not yet stored is not added.
        /// </summary>
        public string updatechat(chat c)
        {
            create_database();
            try
            {
                connection.CreateTable<chat>();
                connection.Update(c);
                connection.Close();
                return "updated";
            }
            catch (SQLiteException ex)
            {
                connection.Close();
                return ex.Message;
            }
        }
    }
}
