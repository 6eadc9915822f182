/*
 * Keeps the on-disk state of one file (name, extension, folder, size, creation date, type, icon
 * and optional plotted data) in bindable properties and renames the file when Name or Extension is
 * edited. The constructor and SetNewPath call UpdateInfos, which reads the path through the file
 * services and then derives the type and icon in UpdateType. An edit to Name or Extension raises
 * PropertyChanged, which the instance handles itself: ChangingName or ChangingExtension calls
 * nameChanged, which cleans the values, picks a free name or moves the file. The isUpdateNameExt
 * flag keeps internal assignments from starting a rename.
 */
using BaseLibrary;
using BaseLibrary.DependencyInjection;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;

namespace Brivirel.Models.Files;

/// <summary>
/// Represente a file infos from a file (extension, name, size, date, etc.).
/// </summary>
public class FileWorkInfo : INotifyPropertyChanged, IComparable
{
    /// <summary>
    /// Used for path parsing and free-name lookup; the constructor falls back to the container when
    /// none is passed.
    /// </summary>
    protected IFileServices fileServices;
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Raises PropertyChanged only when the value really differs, so assigning an equal value never
    /// starts a rename.
    /// </summary>
    private bool  SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        return true;
    }

    // Propriétés notifiées
    private string name;
    public string Name
    {
        get => name;
        set => SetField(ref name, value);
    }

    private string extension;
    public string Extension
    {
        get => extension;
        set => SetField(ref extension, value);
    }

    private float size = 0;
    public float Size
    {
        get => size;
        private set => SetField(ref size, value);
    }

    private DateTime date = default;
    public DateTime Date
    {
        get => date;
        private set => SetField(ref date, value);
    }

    private string icon;
    public string Icon
    {
        get => icon;
        private set => SetField(ref icon, value);
    }

    private bool? isCorrupted = null;
    public bool? IsCorrupted
    {
        get => isCorrupted;
        private set => SetField(ref isCorrupted, value);
    }

    public FileWorkType? Type { get; private set; }
    /// <summary>
    /// Filled in place by SetData; when it holds any items, UpdateType picks FileWorkType.Data
    /// instead of matching the extension.
    /// </summary>
    public ObservableCollection<(double, double)> Data { get; set; }

    public DataFileStamp? DataStamp { get; set; }

    string filePath = string.Empty;
    private string folder = string.Empty;
    /// <summary>
    /// Serializes the in-place rewrite of Data in SetData.
    /// </summary>
    private readonly object _dataLock = new();

    public FileWorkInfo(string infilePath, IFileServices fileServices = null)
    {
        // The instance subscribes to its own event before UpdateInfos so the handler is already
        // attached, but UpdateInfos raises isUpdateNameExt while it assigns, so construction never
        // moves the file.
        this.fileServices = fileServices ?? Locator.ConstantContainer.Resolve<IFileServices>();
        filePath = infilePath;
        PropertyChanged += OnOwnPropertyChanged;
        UpdateInfos();

    }
    private void OnOwnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Both cases stop when isUpdateNameExt is set, and both skip the rename when Name is
        // blank.
        switch(e.PropertyName)
        {
            case nameof(Name):
                if (isUpdateNameExt) return;
                if (string.IsNullOrWhiteSpace(Name)) break;
                ChangingName();
                break;

            case nameof(Extension):
                if (isUpdateNameExt) return;
                if (string.IsNullOrWhiteSpace(Name)) break;
                ChangingExtension();
                break;

        }
    }

    /// <summary>
    /// isUpdateNameExt is true while code assigns Name or Extension from the path; isTypeSetted is
    /// true once UpdateType received an explicit type.
    /// </summary>
    bool isUpdateNameExt = false;
    bool isTypeSetted = false;
    /// <summary>
    /// Last values that were moved successfully; an edit equal to them is ignored.
    /// </summary>
    string oldName, oldExtenstion;
    private void ChangingName()
    {
        if (isUpdateNameExt) return;
        if (Name == oldName) return;

        if (nameChanged() == false)
            return;

        // Only reached after a successful File.Move, so oldName tracks the name on disk.
        oldName = this.Name;
    }

    private void ChangingExtension()
    {
        if (isUpdateNameExt) return;
        if (Extension == oldExtenstion) return;
        if (nameChanged() == false)
            return;

        oldExtenstion = Extension;


    }
    /// <summary>
    /// Gets the path file on drive.
    /// </summary>
    /// <returns>Full path of current file.</returns>
    public string GetPathFile()
    {
        return filePath;
    }
    /// <summary>
    /// Gets the name file with extension.
    /// </summary>
    /// <returns>[this] file name with extension.</returns>
    public string GetFullName()
    {
        // Omits the dot when the extension is blank, e.g. "data" with "txt" gives "data.txt" and
        // "data" with "" gives "data".
        return Name + (string.IsNullOrWhiteSpace(Extension) ? "" : "." + Extension);
    }


    /// <summary>
    /// Sets the new path.
    /// </summary>
    /// <param name="infilePath">The infile path.</param>
    public void SetNewPath(string infilePath)
    {
        filePath = infilePath;
        UpdateInfos();
    }
    /// <summary>
    /// Gets the folder.
    /// </summary>
    /// <returns></returns>
    public string GetFolder() => folder;


    /// <summary>
    /// Sets the corrupted state of the file: true when corrupted, otherwise unset.
    /// </summary>
    /// <param name="value">Is corrupted?</param>
    public void SetCorrupted(bool value)
    {
        // False is stored as null, so through this method IsCorrupted is either true or unset,
        // never false.
        IsCorrupted = value == true ? true : null;
    }

    /// <summary>
    /// Updates the infos (name, extension, folder, size, date and type) from the file path.
    /// </summary>
    public void UpdateInfos()
    {
        string name = string.Empty, ext = string.Empty;
        // The path, name, folder and extension are passed by reference, so the service fills name,
        // folder and ext and may also rewrite filePath.
        this.fileServices.Name.InfoFromFilePath(ref filePath, ref name, ref folder, ref ext);
        isUpdateNameExt = true;
        this.Name = name;
        this.Extension = ext;
        isUpdateNameExt = false;
        // Length in bytes divided by 1000, so a 2500-byte file gives 2.5.
        this.Size = new System.IO.FileInfo(filePath).Length / 1000f;
        this.Date = File.GetCreationTime(filePath);
        // An explicit type from UpdateType(type) survives later refreshes; otherwise the type is
        // recomputed from the current Data and extension.
        if (isTypeSetted == false) UpdateType();

    }

    /// <summary>
    /// Updates the type of this file.
    /// Overrding the file type automaticly selected by file extensions by specified one if not null.
    /// </summary>
    public void UpdateType(FileWorkType? type = null)
    {
        if (type is not null)
        {
            this.Type = type;
            this.isTypeSetted = true;

        }
        else if (this.Data?.Count > 0)
        {
            this.Type = FileWorkType.Data;
        }
        else
        {
            // Extension matching ignores case, so "jpg", "Jpg" and "JPG" all give Image.
            if (this.Extension.ToUpper() == "JPG" || this.Extension.ToUpper() == "PNG" || this.Extension.ToUpper() == "GIF")
            {
                this.Type = FileWorkType.Image;
            }
            else if (this.Extension.ToUpper() == "CIF")
            {
                this.Type = FileWorkType.CIF;
            }
            else if (this.Extension.ToUpper() == "TXT")
            {
                this.Type = FileWorkType.Text;
            }
            else if (this.Extension.ToUpper() == "SIN")
            {
                // A .sin file named WORKFILE is marked Hidden; other .sin files are Pelrenia.
                if (Name.ToUpper() == "WORKFILE")
                    this.Type = FileWorkType.Hidden;
                else
                    this.Type = FileWorkType.Pelrenia;
            }
            else if (this.Extension.ToUpper() == "XML")
            {
                // properties.xml and telcharoptions.xml, in any case, are marked Hidden; other
                // .xml files are XML.
                if (Name.ToUpper() == "PROPERTIES" || Name.ToUpper() == "TELCHAROPTIONS")
                    this.Type = FileWorkType.Hidden;
                else
                    this.Type = FileWorkType.XML;
            }
            else
                this.Type = FileWorkType.Other;
        }


        // The icon is a single character built from a code point; Other, Hidden and every type
        // without a case get the character for code point 0.
        switch (this.Type)
        {
            case FileWorkType.Pelrenia:
                Icon = char.ConvertFromUtf32(0x1F4DC);
                break;
            case FileWorkType.Data:
                Icon = char.ConvertFromUtf32(0x1F4C8);
                break;
            case FileWorkType.Image:
                Icon = char.ConvertFromUtf32(0x1F304);
                break;
            case FileWorkType.Other:
                Icon = char.ConvertFromUtf32(0x0);
                break;
            case FileWorkType.CIF:
                Icon = char.ConvertFromUtf32(0x1F4CA);
                break;
            case FileWorkType.Text:
                Icon = char.ConvertFromUtf32(0x1F4DD);
                break;
            case FileWorkType.XML:
                Icon = char.ConvertFromUtf32(0x1F4D1);
                break;
            default:
                Icon = char.ConvertFromUtf32(0x0);
                break;
        }
    }

    private bool nameChanged()
    {
        // Returns true only when the file was actually moved; every other branch returns false so
        // callers leave oldName or oldExtenstion unchanged.
        if (isUpdateNameExt) return false;

        string newFilePath = Path.Combine(folder, Name + "." + Extension);
        string newName = FileMethods.CutCharacterFileForbiden(Name, true);
        string newExtension = FileMethods.CutCharacterFileForbiden(Extension, true);
        // Assigning the cleaned values raises PropertyChanged again, so the rename runs once more
        // with values that no longer contain forbidden characters.
        if (newName != Name || newExtension != Extension)
        {
            if (newName != Name) Name = newName;
            if (newExtension != Extension) Extension = newExtension;
            return false;
        }
        // When the target already exists, Name is replaced by the name the service reports as
        // available, which again re-enters the handler and retries the move under that name.
        if (File.Exists(newFilePath))
        {
            string nf = newFilePath.Substring(0);
            nf = fileServices.Name.FileNameAvailable(nf);
            Name = Path.GetFileNameWithoutExtension(nf);
            return false;
        }
        else
        {
            try
            {
                // Only a successful move updates filePath, and folder stays the same. If the move
                // throws, Name and Extension are restored from the previous path and the method returns false.
                File.Move(filePath, newFilePath);
                filePath = newFilePath;
                return true;
            }
            catch (Exception)
            {
                // The flag is set so restoring Name and Extension from the old path does not try
                // another move.
                isUpdateNameExt = true;
                Name = Path.GetFileNameWithoutExtension(filePath);
                Extension = Path.GetExtension(filePath).TrimStart('.');
                isUpdateNameExt = false;
            }
        }

        return false;
    }

    /// <summary>
    /// Sets the file data, overwriting existing data.
    /// </summary>
    public void SetData(double[] xs, double[] ys)
    {
        // Mismatched lengths or a null array drop Data entirely instead of keeping a partial set.
        if (xs == null || ys == null || xs.Length != ys.Length)
        {
            Data = null;
            return;
        }

        lock (_dataLock)
        {
            if(Data ==null)
                Data = new ObservableCollection<(double, double)>();

            // Existing items are overwritten by index and new ones appended, so bound views
            // receive item changes instead of a new collection; with 5 old points and 3 new ones,
            // 3 are replaced and 2 removed below.
            for (int i = 0; i < xs.Length; i++)
            {
                if (i < Data.Count)
                    Data[i] = (xs[i], ys[i]);
                else
                    Data.Add((xs[i], ys[i]));
            }
            // clear excess values if dataCollection had more values than the new data
            while (Data.Count > xs.Length)
                Data.RemoveAt(Data.Count - 1);
        }
    }

    /// <summary>
    /// Compare this instance to another ignore case sensitive, by the file names.
    /// </summary>
    /// <param name="obj">The object to compare.</param>
    public int CompareTo(object obj)
    {
        // Compares names only, ignoring extension and case, so "Data.txt" and "DATA.cif" compare
        // equal; objects that are not FileWorkInfo or string are compared by their ToString.
        if (obj is FileWorkInfo)
            return this.Name.ToUpper().CompareTo((obj as FileWorkInfo).Name.ToUpper());
        else if (obj is string)
            return this.Name.ToUpper().CompareTo((obj as string).ToUpper());
        else
            return (this.Name.ToUpper().CompareTo(obj.ToString().ToUpper()));
    }
    public override string ToString()
    {
        return Name + (string.IsNullOrWhiteSpace(Extension) ? "" : "." + Extension);
    }


}

/// <summary>
/// UpdateType assigns Pelrenia, Data, CIF, Image, Text, Hidden, XML and Other on its own; ZIP,
/// Binary, AnalysisResult and AnalysisError are set only when passed to UpdateType explicitly.
/// </summary>
public enum FileWorkType
{
    Pelrenia,
    Data,
    CIF,
    Image,
    Text,
    Other,
    Hidden,
    XML,
    ZIP,
    Binary,
    AnalysisResult,
    AnalysisError
}
