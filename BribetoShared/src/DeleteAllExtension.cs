/*
 * Deletes every row of the table mapped to T with one raw DELETE statement and returns SQLite's
 * affected-row count as a task. Only three model types are recognised, each mapped to a fixed
 * table name. Any other T throws before the database is touched.
 */
using SQLite;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Bribeto.Shared {
    public static class DeleteAllExtension {
        public static Task<int> DeleteAllAsync<T>(this SQLiteAsyncConnection instance,
            CancellationToken cancellationToken = default(CancellationToken)) {
            string table;
            if(typeof(T) == typeof(FacilityInfoItem)) {
                table = "if";
            }
            else if(typeof(T) == typeof(AccountModel)) {
                table = "Account";
            }
            else if(typeof(T) == typeof(FacilityModel)) {
                table = "Facilities";
            }
            else {
                throw new Exception("DeleteAllAsync - unknown class");
            }
            return instance.ExecuteAsync($"DELETE FROM \"{table}\"");
        }
    }
}
