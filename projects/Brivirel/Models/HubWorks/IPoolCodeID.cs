namespace Brivirel.Models.HubWorks
{
    /// <summary>
    /// Every object of the library that holds a code, so new codes are unique and an object can be
    /// found by its code.
    /// </summary>
    public interface IPoolCodeID
    {
        /// <summary>The Works folder of the library.</summary>
        string FolderRootLibraryWork { get; }
        void SetFolderLibrary(string folder);
        /// <summary>Adds the object; one whose code is invalid or already held gets a new code first.</summary>
        void Add(ObjectCodeID obj);
        void AddWithoutVerificationID(ObjectCodeID obj);
        void Remove(ObjectCodeID obj);
        /// <summary>Removes the object and, for a work entry, all its descendants.</summary>
        void RemoveAndChildren(ObjectCodeID obj);
        bool HasObject(ObjectCodeID obj);
        bool HasCode(string code);
        ObjectCodeID Get(string code);
        List<ObjectCodeID> Read();
        void Clear();
    }
}
