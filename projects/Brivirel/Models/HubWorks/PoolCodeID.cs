/*
 * A thread-safe registry of ObjectCodeID objects, looked up by their CodeID. Every access locks
 * the private list. Add keeps the codes unique by asking a clashing or invalid object to change
 * its code. AddWithoutVerificationID skips that check.
 */
namespace Brivirel.Models.HubWorks
{
    public class PoolCodeID : IPoolCodeID
    {
        /// <summary>
        /// The list itself serves as the lock object.
        /// </summary>
        readonly List<ObjectCodeID> objects = new List<ObjectCodeID>();

        public string FolderRootLibraryWork { get; private set; }

        public void SetFolderLibrary(string folder) => FolderRootLibraryWork = folder;

        public void Add(ObjectCodeID obj)
        {
            lock (objects)
            {
                // Passing an invalid code, or a code held by another object, calls
                // ChangeCodeID(false). Re-adding the same object keeps its code, because the
                // comparison skips the object itself.
                if (!ObjectCodeID.VerifyCodeID(obj.CodeID) || objects.Exists(x => x != obj && x.CodeID == obj.CodeID))
                    obj.ChangeCodeID(false);
                if (!objects.Contains(obj)) objects.Add(obj);
            }
        }

        /// <summary>
        /// Without the check, two registered objects can share a code, and Get then returns the
        /// first one.
        /// </summary>
        public void AddWithoutVerificationID(ObjectCodeID obj)
        {
            lock (objects)
                if (!objects.Contains(obj)) objects.Add(obj);
        }

        public void Remove(ObjectCodeID obj)
        {
            lock (objects) objects.Remove(obj);
        }

        /// <summary>
        /// Works down through Children recursively. Each Remove locks separately, so the whole
        /// removal is not atomic.
        /// </summary>
        public void RemoveAndChildren(ObjectCodeID obj)
        {
            Remove(obj);
            if (obj is WorkInfoBase info)
                foreach (WorkInfoBase child in info.Children)
                    RemoveAndChildren(child);
        }

        public bool HasObject(ObjectCodeID obj)
        {
            lock (objects) return objects.Contains(obj);
        }

        public bool HasCode(string code)
        {
            lock (objects) return objects.Exists(x => x.CodeID == code);
        }

        /// <summary>
        /// Returns the first object with that code, or null if there is none.
        /// </summary>
        public ObjectCodeID Get(string code)
        {
            lock (objects) return objects.Find(x => x.CodeID == code);
        }

        public List<ObjectCodeID> Read()
        {
            // Returns a copy, so callers can iterate it without holding the lock.
            lock (objects) return new List<ObjectCodeID>(objects);
        }

        public void Clear()
        {
            lock (objects) objects.Clear();
        }
    }
}
