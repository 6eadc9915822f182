/*
 * Copies tutorial folders shipped with the application into per-user project folders and builds
 * project info trees for them; it also copies and runs a test script. SetPelreniaFolderNames must
 * be called first, because each folder name's position sets its project ID, source path, title and
 * description. CreateProjectsFromPelreniaFolder walks each named folder and creates the project
 * and tutorial directories. It copies changed files through SynchronizeTutorialWorkFiles, which
 * uses a hash registry, retries and an encrypted-copy fallback. When any file changed, it reloads
 * the folder tree with GetInfoBase and pushes titles and descriptions from info.txt and the first
 * lines of the .xye files.
 */
#region using

using BaseLibrary;
using BaseLibrary.DependencyInjection;
using BaseLibrary.Text;
using Brivirel.Models.Basic;
using Brivirel.Models.HubWorks;
using Pelrenia;
using Pelrenia.Interpreter;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

#endregion

namespace Brivirel.Business.Main
{
	public class PelreniaFolderSinBusiness : IPelreniaFolderSinBusiness
	{
		#region constructor

		public PelreniaFolderSinBusiness(IFileServices fileServices = default)
		{
			// Uses the injected service first, then the container's registration, and throws only
			// when both are null.
			this.fileServices = fileServices ?? Locator.ConstantContainer.Resolve<IFileServices>() ?? throw new ArgumentNullException(nameof(fileServices));
		}

		#endregion

		#region public and override methods

		public void SetPelreniaFolderNames(string[] folderNames)
		{
			// Keeps the caller's array as is. Position 0 later selects the tutorial description,
			// and every position maps to one project ID through GetProjectID.
			pelreniaFolderNames = folderNames;
		}

		/// <summary>
		/// Verifies if all Pelrenia tutorial folders exist in the specified base application folder.
		/// </summary>
		/// <param name="folderApp">The base path of the application folder to search for tutorial folders.</param>
		/// <returns><see langword="true"/> if every expected tutorial folder exists; otherwise, <see langword="false"/>,
		/// also when no tutorial folder names are set.</returns>
		public bool DoAllSinTutorialFolderExist(string folderApp)
		{
			if (pelreniaFolderNames == null || pelreniaFolderNames.Length == 0)
			{
				return false;
			}

			string[] folderTutorials = pelreniaFolderNames.Select(x => Path.Combine(folderApp, x)).ToArray();

			return folderTutorials.All(x => Directory.Exists(x));
		}

		/// <summary>
		/// Returns an array parallel to the folder names. An entry holds the project ID when that
		/// folder exists and the pool knows the code, and stays null otherwise.
		/// </summary>
		public string[] DoesProjectFoldersAlreadyExist(IPoolCodeID poolCodeID, string folderWorks, int sizeCodeID)
		{
			return ProcessProjectDirectory(poolCodeID, folderWorks, sizeCodeID);
		}

		public string[] GetProjectCodesOld()
		{
			// Callers receive the same static array instance, so changing its elements changes it
			// for every caller.
			return _projectCodeOld;
		}

		/// <summary>
		/// The result carries the newline-joined missing-folder message and an array parallel to
		/// the folder names. Entries stay null for missing, empty or unchanged folders. The first
		/// sync or info-load error ends the run and is returned in place of that result.
		/// </summary>
		public async Task<GOSResult> CreateProjectsFromPelreniaFolder(IPoolCodeID poolCodeID, string folderApp, string folderAppData, string folderWorks, int sizeCodeID)
		{
			if (pelreniaFolderNames == null || pelreniaFolderNames.Length == 0)
			{
				return new GOSResult(false, "Pelrenia folder names not set");
			}

			string[] pelreniaTutorials = pelreniaFolderNames.Select(x => Path.Combine(folderApp, x)).ToArray();

			Exception exSearch;
			ProjectInfo[] projectInfo = new ProjectInfo[pelreniaTutorials.Length];
			string messageSearch = string.Empty;

			// Counts across all folders and tutorials, and grows only when a source .xye exists.
			// WorkCode therefore gives each copied file base a distinct numeric suffix within one
			// run.
			int countWorksTutorial = 0;
			int t = 0;
			while (t < pelreniaTutorials.Length)
			{
				bool workChanged = false;

				if (!Directory.Exists(pelreniaTutorials[t]))
				{
					if (messageSearch.IsNotNullOrWhiteSpace())
					{
						messageSearch += Environment.NewLine;
					}

					// A missing folder is reported in the message and skipped; it does not fail
					// the run.
					messageSearch += $"The folder from Pelrenia \"{pelreniaFolderNames[t]}\" does not exist";
					++t;
					continue;
				}

				string projectID = GetProjectID(sizeCodeID, t);

				string projectPath = Path.Combine(folderWorks, projectID);

				if (!Directory.Exists(projectPath))
				{
					Directory.CreateDirectory(projectPath);
				}

				string[] folderPelrenia = Directory.GetDirectories(pelreniaTutorials[t]);
				if (folderPelrenia.Length == 0)
				{
					++t;
					continue;
				}

				(string codeID, string title, string description)[] generalInfo = new (string, string, string)[folderPelrenia.Length];
				// Both arrays are indexed by tutorial subfolder p. A slot stays default or null
				// when that subfolder has no info.txt or no usable .xye header.
				List<(string codeIDParent, string codeID, string tile, string description)>[] dataInfo = new List<(string, string, string, string)>[(folderPelrenia.Length)];

				for (int p = 0; p < folderPelrenia.Length; p++)
				{
					string keyCodeID = Path.GetFileName(folderPelrenia[p]);

					string codeIDTutorial = "E" + keyCodeID;
					// Example: subfolder "01_Intro" becomes "E01_Intro", then "E01Intro", and is
					// padded with 'E' up to ObjectCodeID.SizeCodeID. A name longer than that size
					// gives a negative count, which throws.
					codeIDTutorial = codeIDTutorial.Replace("_", string.Empty).Replace(" ", string.Empty);
					codeIDTutorial += new string('E', ObjectCodeID.SizeCodeID - codeIDTutorial.Length);

					string tutorialPath = Path.Combine(projectPath, codeIDTutorial);
					if (!Directory.Exists(tutorialPath))
					{
						Directory.CreateDirectory(tutorialPath);
					}

					string workCodeIDTutorial = Path.Combine(folderPelrenia[p], $"{_tutorialInfo}.txt");

					if (File.Exists(workCodeIDTutorial))
					{
						// The tuple's title is the raw folder name, and its description is the
						// whole info.txt text.
						generalInfo[p] = (codeIDTutorial, keyCodeID, File.ReadAllText(workCodeIDTutorial));
					}

					for (int y = 0; y < _tutorialFileNamesBase.Length; y++)
					{
						// The name is built before the existence check, so it uses the counter as
						// it stands for this base name.
						string nameWork = WorkCode(_tutorialFileNamesBase[y], t, countWorksTutorial);
						string workSourcePath = Path.Combine(folderPelrenia[p], $"{_tutorialFileNamesBase[y]}.xye");
						string folderTutorialPath = Path.Combine(codeIDTutorial, nameWork);

						string workPath = Path.Combine(projectPath, folderTutorialPath);

						if (File.Exists(workSourcePath))
						{
							string[] workInfo = File.ReadAllLines(workSourcePath);
							// The first two lines serve as title and description. For example, "//
							// Basics //" trims to "Basics". Files with fewer than two lines add no
							// entry but are still synchronized.
							if (workInfo.Length >= 2)
							{
								(dataInfo[p] ?? (dataInfo[p] = new())).Add((codeIDTutorial, nameWork, workInfo[0].Trim([' ', '/']), workInfo[1].Trim([' ', '/']))); // spaces and slashes
							}

							// Returning here leaves files already copied in place, and none of
							// this folder's info is written.
							GOSResult? exSynchronize = SynchronizeTutorialWorkFiles(folderPelrenia[p], workPath, _tutorialFileNamesBase[y], folderAppData, out bool workFileChanged);
							if (exSynchronize != null)
							{
								return exSynchronize.Value;
							}

							if (workFileChanged && !workChanged)
							{
								workChanged = true;
							}

							++countWorksTutorial;
						}
					}
				}

				// info

				if (!workChanged) // if no files are changed does not need make folder infos.
				{
					generalInfo = null!;
					dataInfo = null!;

					++t;
					continue; // next folder
				}

				// The project-level info is rebuilt only for folders where at least one file was
				// copied.
				ProjectInfo infoBase = new ProjectInfo(false, projectPath, poolCodeID, fileServices);

				exSearch = await GetInfoBase(infoBase, poolCodeID);
				if (exSearch != null)
				{
					return new GOSResult(exSearch);
				}

				// The description is chosen only by index: position 0 gets the tutorial text and
				// every other position gets the examples text.
				if (t == 0)
				{
					infoBase.Title = pelreniaFolderNames[t];
					infoBase.Description = "Some tutorials to learn how to use Pelrenia. Follow the Pelrenia Manual tutorials";
				}
				else
				{
					infoBase.Title = pelreniaFolderNames[t];
					infoBase.Description = "Ready-made examples of calculating and refining parameters, with each line of the model explained";
				}

				WorkInfoMethods.VerifyTitle(infoBase);
				infoBase.WriteProperty();

				// When Children is null, the lifted comparison is false and the loop does not run.
				for (int i = 0; i < infoBase.Children?.Count; i++)
				{
					if (infoBase.Children[i] == null)
					{
						continue;
					}

					(string codeID, string title, string description) a = generalInfo.FirstOrDefault(x => x.codeID == infoBase.Children[i].CodeID);
					// FirstOrDefault yields a tuple with a null codeID when no info.txt matched
					// this child, so only matched children are updated.
					if (a.codeID != null)
					{
						string titleTutorial = a.title;
						string descriptionTutorial = a.description;
						bool writeProperty = false;
						if (infoBase.Children[i].Title != titleTutorial)
						{
							infoBase.Children[i].Title = titleTutorial;
							writeProperty = true;
						}

						if (infoBase.Children[i].Description != descriptionTutorial)
						{
							infoBase.Children[i].Description = descriptionTutorial;
							writeProperty = true;
						}

						if (writeProperty)
						{
							WorkInfoMethods.VerifyTitle(infoBase.Children[i]);
							infoBase.Children[i].WriteProperty();
						}
					}

					// Loads this tutorial folder's own children so its work entries can be marked
					// ready and synced below.
					exSearch = await GetInfoBase(infoBase.Children[i], poolCodeID);
					if (exSearch != null)
					{
						return new GOSResult(exSearch);
					}

					for (int j = 0; j < infoBase.Children[i].Children.Count; j++)
					{
						infoBase.Children[i].Children[j].IsReady = true;

						// Picks the list whose first entry names this tutorial as parent, then the
						// entry for this work code. The Value is null when either lookup fails.
						var e = dataInfo.FirstOrDefault(x => x != null && x.Count > 0 && x[0].codeIDParent == infoBase.Children[i].CodeID)?.FirstOrDefault(x => x.codeID == infoBase.Children[i].Children[j].CodeID);
						if (e is not null && e.HasValue) // sync
						{
							bool syncInfo = false;
							// Blank header values never overwrite an existing title or
							// description.
							if (e.Value.tile.IsNotNullOrWhiteSpace() && infoBase.Children[i].Children[j].Title != e.Value.tile)
							{
								infoBase.Children[i].Children[j].Title = e.Value.tile;
								syncInfo = true;
							}

							if (e.Value.description.IsNotNullOrWhiteSpace() && infoBase.Children[i].Children[j].Description != e.Value.description)
							{
								infoBase.Children[i].Children[j].Description = e.Value.description;
								syncInfo = true;
							}

							if (syncInfo)
							{
								WorkInfoMethods.VerifyTitle(infoBase.Children[i].Children[j]);
								infoBase.Children[i].Children[j].WriteProperty();
							}
						}
					}
				}

				infoBase.UpdateChildrenInfos();

				projectInfo[t] = infoBase;

				// clean variable
				generalInfo = null!;
				dataInfo = null!;

				++t;
			}

			// Success is true even when some folders were missing; the caller must inspect the
			// message.
			return new GOSResult(true, null!, messageSearch, 0, projectInfo);
		}

		private string WorkCode(string fileNameBase, int t, int countWorksTutorial)
		{
			string result = "W" + fileNameBase;
			// Example: base "sample" with counter 3 gives "Wsample3", which is then padded with
			// 'W' up to ObjectCodeID.SizeCodeID.
			result = result.Replace("_", string.Empty).Replace(" ", string.Empty) + countWorksTutorial.ToString();
			result += new string('W', ObjectCodeID.SizeCodeID - result.Length);

			return result;
		}

		/// <summary>
		/// Synchronizes a tutorial's visible files while preserving user-created work folders.
		/// </summary>
		/// <param name="sourceFolder">The Pelrenia tutorial source folder.</param>
		/// <param name="workPath">The user's <c>Wxxx</c> work folder.</param>
		/// <param name="fileNameBase">The source file name.</param>
		/// <param name="folderAppData">The <c>ProgramData\AppData</c> folder.</param>
		/// <param name="workChanged">True when at least one tutorial file changed.</param>
		/// <returns>An error result, or <see langword="null"/> when no error occurred.</returns>
		/// <exception cref="IOException">Thrown when the user's work folder cannot be created.</exception>
		private GOSResult? SynchronizeTutorialWorkFiles(string sourceFolder, string workPath, string fileNameBase, string folderAppData, out bool workChanged)
		{
			workChanged = false;
			// Every file in the subfolder is checked, and each one whose name contains the base
			// name (case-insensitive) is synced, such as sample.xye and sample.sin for "sample".
			string[] sourceFiles = Directory.GetFiles(sourceFolder);
			if (sourceFiles.Length == 0)
			{
				return null;
			}

			// The registry is per work folder, and the finally block saves it. Hashes recorded
			// before an error or return therefore persist.
			TutorialSourceRegistry sourceRegistry = TutorialSourceRegistry.Load(fileServices, workPath);

			try
			{
				foreach (string sourcePath in sourceFiles)
				{
					string fileName = Path.GetFileName(sourcePath);
					if (!fileName.Contains(fileNameBase, StringComparison.CurrentCultureIgnoreCase))
					{
						continue;
					}

					string destinationPath = GetTutorialDestinationPath(workPath, fileName);
					string sourceRegistryKey = TutorialSourceRegistry.Key(workPath, destinationPath);
					// Unchanged files still record their hash, so folders made before the registry
					// existed become registered without being rewritten.
					if (!ShouldUpdateTutorialFile(sourcePath, destinationPath, sourceRegistry.Get(sourceRegistryKey), out string sourceFileHash))
					{
						sourceRegistry.Set(sourceRegistryKey, sourceFileHash);
						continue;
					}

					Directory.CreateDirectory(workPath);

					try
					{
						CopyTutorialFile(sourcePath, destinationPath, folderAppData);
						workChanged = true;
					}
					catch (Exception ex)
					{
						string fileToCopy = Path.GetFileName(destinationPath);
						// The failing file's hash is not recorded, so the next run tries it again.
						return new GOSResult(false, ex, $"Error copying {fileToCopy} file from tutorial folder");
					}

					sourceRegistry.Set(sourceRegistryKey, sourceFileHash);
				}
			}
			finally
			{
				sourceRegistry.Save();
			}

			return null;
		}

		private string GetTutorialDestinationPath(string workPath, string fileName)
		{
			// Every .sin source is renamed to the fixed Pelrenia file name, so a work folder holds
			// a single script whatever the source file was called.
			if (Path.GetExtension(fileName).Equals(".sin", StringComparison.OrdinalIgnoreCase))
			{
				return Path.Combine(workPath, BrivirelStatic.PelreniaFileName);
			}

			return Path.Combine(workPath, fileName);
		}

		/// <summary>
		/// Copy when the destination is missing. With a registered hash, copy only when the source
		/// hash differs. Without one, skip identical content and otherwise copy only when the
		/// source is newer.
		/// </summary>
		private bool ShouldUpdateTutorialFile(string sourcePath, string destinationPath, string? registeredHash, out string sourceHash)
		{
			sourceHash = TutorialSourceRegistry.HashFile(sourcePath);

			// A registered hash is explicit: boot only updates when the source changed.
			if (!File.Exists(destinationPath))
			{
				return true;
			}

			if (registeredHash is not null)
			{
				return !string.Equals(sourceHash, registeredHash, StringComparison.OrdinalIgnoreCase);
			}

			// Old work folders had no registry. Register current equal content without
			// rewriting. Use timestamps only for different or unreadable content.
			if (string.Equals(sourceHash, TutorialSourceRegistry.HashFile(destinationPath), StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}

			return File.GetLastWriteTime(sourcePath) > File.GetLastWriteTime(destinationPath);
		}

		private void CopyTutorialFile(string sourcePath, string destinationPath, string folderAppData)
		{
			// The existing copy is removed first so the copy below writes a fresh file.
			if (File.Exists(destinationPath))
			{
				fileServices.File.TryDeleteFile(destinationPath);
			}

			// A plain copy is tried first. An IOException is caught only when the source is
			// encrypted; any other failure propagates to the caller.
			if (Path.GetExtension(sourcePath).Equals(".sin", StringComparison.OrdinalIgnoreCase))
			{
				bool encrypted = false;
				try
				{
					CopyTutorialFileWithRetry(sourcePath, destinationPath);
				}
				catch (IOException) when (fileServices.File.VerifyIfEncrypted(sourcePath))
				{
					//// Pelrenia tutorial .sin files are encrypted in the application
					//// folder and the decrypted readable copy is not saved there.
					//// The decrypted copy is saved in the user's Wxxx tutorial folder.
					encrypted = true;
				}

				if (encrypted)
				{
					fileServices.File.CopyFileCarefulEncription(sourcePath, destinationPath, folderAppData);
					// The source timestamps are copied onto the decrypted file, so the timestamp
					// fallback in ShouldUpdateTutorialFile sees them as equally old.
					File.SetCreationTime(destinationPath, File.GetCreationTime(sourcePath));
					File.SetLastWriteTime(destinationPath, File.GetLastWriteTime(sourcePath));
					File.SetLastAccessTime(destinationPath, File.GetLastAccessTime(sourcePath));
				}

				return;
			}

			CopyTutorialFileWithRetry(sourcePath, destinationPath);
		}

		private void CopyTutorialFileWithRetry(string sourcePath, string destinationPath)
		{
			const int maxRetries = 3;
			const int delay = 100;

			// Makes up to four attempts with 100 ms between them and rethrows the last
			// IOException. Other exception types are not retried.
			for (int i = 0; i <= maxRetries; i++)
			{
				try
				{
					fileServices.File.CopyConserveTime(sourcePath, destinationPath, true, true);
					break;
				}
				catch (IOException)
				{
					if (i == maxRetries)
					{
						throw;
					}

					Thread.Sleep(delay);
				}
			}
		}

		#endregion

		#region private methods

		private string[] ProcessProjectDirectory(IPoolCodeID poolCodeID, string folderWorks, int sizeCodeID)
		{
			// Expects SetPelreniaFolderNames to have been called first; when the names are null,
			// this line throws.
			string[] result = new string[pelreniaFolderNames.Length];

			for (int t = 0; t < pelreniaFolderNames.Length; t++)
			{
				string projectID = GetProjectID(sizeCodeID, t);

				string projectPath = Path.Combine(folderWorks, projectID);

				if (!Directory.Exists(projectPath))
				{
					continue;
				}
				else
				{
					// Existing project folders whose ID the pool does not hold are deleted
					// recursively.
					if (poolCodeID.HasCode(projectID))
					{
						result[t] = projectID;
					}
					else
					{
						Directory.Delete(projectPath, true);
					}
				}
			}

			return result;
		}

		private string GetProjectID(int sizeCodeID, int index)
		{
			string codeID = "P";
			string pelreniaFolderName = pelreniaFolderNames[index];
			// Example: "Tutorials" with size 11 gives "PTutorial" padded to "PTutorialPP". An
			// empty name makes Substring's length negative, which throws.
			codeID += pelreniaFolderName.Substring(0, pelreniaFolderName.Length - 1);
			codeID += new string('P', sizeCodeID - codeID.Length);
			return codeID;
		}

		/// <summary>
		/// Returns null on a clean load. A GOSException that can continue is kept as the result
		/// while processing goes on, and the first other exception is returned at once. IsReady is
		/// set only when the load call itself did not throw.
		/// </summary>
		private async Task<Exception> GetInfoBase(WorkInfoBase infobase, IPoolCodeID poolCodeID)
		{
			Exception exResult = null;

			try
			{
				await WorkInfoMethods.GetChildrenInfoFromFolderAsync(null!, null!, infobase, poolCodeID, false, null!);

				infobase.IsReady = true;
			}
			catch (GOSException ex)
			{
				exResult = ex;
				if (!ex.CanContinue)
				{
					return exResult;
				}
			}
			catch (Exception ex)
			{
				exResult = ex;
				return exResult;
			}

			// Drains WorkInfoMethods' static queue, so errors queued by other loads also end up in
			// this result.
			Queue<Exception> exceptions = WorkInfoMethods.Exceptions;
			while (exceptions?.Count > 0)
			{
				Exception ex = exceptions.Dequeue();
				exResult = ex;
				if (ex is GOSException exGosT)
				{
					if (!exGosT.CanContinue)
					{
						return exResult;
					}
				}
				else
				{
					return exResult;
				}
			}

			return exResult;
		}

		#endregion

		#region test pelrenia file creation

		/// <summary>
		/// Copies the test script only when the user has no copy, so an edited user copy is kept.
		/// It then reads the user's copy.
		/// </summary>
		public async Task<GOSResult> PelreniaTestFileCreate(string folderApp, string folderUser)
		{
			string filePathUser = Path.Combine(folderUser, filePathRelativePelreniaTest);
			string pelreniaTutorial = Path.Combine(folderApp, filePathRelativePelreniaTest);

			if (!File.Exists(pelreniaTutorial))
			{
				return new GOSResult(false, "Pelrenia test file does not exist");
			}

			if (!File.Exists(filePathUser))
			{
				try
				{
					fileServices.File.CopyConserveTime(pelreniaTutorial, filePathUser, overwrite: false, onlyIfDifferentDate: false);
					File.Copy(pelreniaTutorial, filePathUser, true);
				}
				catch (Exception ex)
				{
					return new GOSResult(false, ex, "Error copying Pelrenia test file to user folder");
				}
			}

			string? content = null;
			try
			{
				content = await fileServices.Text.ReadTXTAsync(filePathUser);
				// Whitespace-only content counts as a failure, as does a null read.
				if (content!.IsNullOrWhiteSpace())
				{
					return new GOSResult(false, "Pelrenia test file is empty or could not be read");
				}
			}
			catch (Exception ex)
			{
				return new GOSResult(false, ex, "Error reading Pelrenia test file");
			}

			// On success, Message carries the script text, which PelreniaTestExecute then runs.
			return new GOSResult(true, null!, content!, 0, filePathUser);
		}

		public async Task<GOSResult> PelreniaTestExecute(string folderApp, string folderUser)
		{
			GOSResult readResult = await PelreniaTestFileCreate(folderApp, folderUser);
			if (!readResult.Success)
			{
				return readResult;
			}

			string contentSin = readResult.Message;

			// Each call uses a new interpreter, so exceptions and errors from earlier runs do not
			// carry over.
			Interpreter interpreter = new();

			interpreter.SetWorkFolder(folderUser, "test");

			await interpreter.ExecuteTaskAsync('M', contentSin);

			Queue<Exception> exceptions = interpreter.GetExceptions();
			// Exceptions take precedence over script errors, and only the first queued exception
			// is returned.
			if (exceptions.Count > 0)
			{
				return new GOSResult(exceptions.Dequeue());
			}

			IReadOnlyList<Error> errors = interpreter.GetErrors();
			if (errors.Count > 0)
			{
				// All script errors are joined one per line into the message of a failed result.
				string allErrors = string.Join(Environment.NewLine, errors);
				return new GOSResult(false, null!, allErrors);
			}

			return new GOSResult(true);
		}

		#endregion

		private static readonly string[] _projectCodeOld = [ "PTutorialPP", "PExamplePPP" ];
		private static readonly string[] _tutorialFileNamesBase = [ "sample", "stand" ];
		private static readonly string _tutorialInfo = "info";
		private static readonly string filePathRelativePelreniaTest = "test.sin";

		/// <summary>
		/// Null until SetPelreniaFolderNames runs. ProcessProjectDirectory and GetProjectID
		/// dereference it without checking.
		/// </summary>
		private string[] pelreniaFolderNames = null!;
		private IFileServices fileServices = null!;
	}
}
