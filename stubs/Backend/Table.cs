// Stand-in backend: one in-memory table of records, each a message of the contract.
using Google.Protobuf;

namespace SOLRITRA.Backend
{
    public class Table<T> where T : IMessage<T>, new()
    {
        private readonly List<T> rows = new();
        private readonly Func<T, string> idOf;
        private readonly Action<T, string> setId;

        public Table(Func<T, string> idOf, Action<T, string> setId)
        {
            this.idOf = idOf;
            this.setId = setId;
        }

        /// <summary>
        /// Copies of the records, oldest first.
        /// </summary>
        public List<T> All()
        {
            lock (rows)
            {
                return rows.Select(row => row.Clone()).ToList();
            }
        }

        public List<T> Where(Func<T, bool> test)
        {
            return All().Where(test).ToList();
        }

        /// <summary>
        /// A copy of the record with this id, or null.
        /// </summary>
        public T Find(string id)
        {
            lock (rows)
            {
                return rows.Where(row => idOf(row) == id).Select(row => row.Clone()).FirstOrDefault();
            }
        }

        /// <summary>
        /// Stores a copy under a new id, which it returns.
        /// </summary>
        public string Insert(T row)
        {
            T copy = row.Clone();
            setId(copy, Guid.NewGuid().ToString());
            Load(copy);
            return idOf(copy);
        }

        /// <summary>
        /// Stores a copy under the id it already has.
        /// </summary>
        public void Load(T row)
        {
            lock (rows)
            {
                rows.Add(row.Clone());
            }
        }

        /// <summary>
        /// Replaces the record with the same id; false when there is none.
        /// </summary>
        public bool Update(T row)
        {
            lock (rows)
            {
                int index = rows.FindIndex(stored => idOf(stored) == idOf(row));
                if (index < 0)
                {
                    return false;
                }
                rows[index] = row.Clone();
                return true;
            }
        }

        public bool Delete(string id)
        {
            lock (rows)
            {
                return rows.RemoveAll(row => idOf(row) == id) > 0;
            }
        }

        public int RemoveAll(Func<T, bool> test)
        {
            lock (rows)
            {
                return rows.RemoveAll(row => test(row));
            }
        }
    }
}
