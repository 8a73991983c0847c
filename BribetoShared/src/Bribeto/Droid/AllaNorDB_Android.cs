/*
 * Android IAllaNorDB provider, registered with DependencyService, that opens a new async SQLite
 * connection on a fixed database file in the app's local folder.
 */
using System;
using Xamarin.Forms;

using Bribeto.Droid;
using Bribeto.Shared;

[assembly: Dependency (typeof (AllaNorDB_Android))]
namespace Bribeto.Droid
{
    public class AllaNorDB_Android : Java.Lang.Object, IAllaNorDB
    {
        public AllaNorDB_Android()
        {
        }
        public SQLite.SQLiteAsyncConnection GetDatabaseConnection()
        {
            // Changing this name opens a different, empty file.
            var sqliteFilename = "ft_v219.db3";
            string libraryPath = FileAccessHelper.GetLocalFilePath(sqliteFilename);
            // The true argument stores DateTime values as ticks.
            return new SQLite.SQLiteAsyncConnection(libraryPath, true);
        }
    }
}
