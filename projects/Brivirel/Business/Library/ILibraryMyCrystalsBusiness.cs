/*
 * Declares crystal library operations: draining the crystals waiting to be saved, checking whether
 * one is pending, reporting progress, and completing database additions from a crystal record, a
 * CIF file path, or both.
 */
using Brivirel.Models.Crystals;
using Pelrenia.CIF;
using System;
using System.Threading.Tasks;

namespace Brivirel.Business.Library
{
    public interface ILibraryMyCrystalsBusiness
    {
        Tuple<DBCrystal, string, string>[] DrainCrystalsToSave();
        bool ContainsCrystalToSave(DBCrystal crystal);
        void SetProgressNotification(IProgress<DBCrystalProgressArgument> progressNotifier);
        Task CompleteCrystalToAddDb(DBCrystal crystalInfo,string cifFile);
        Task CompleteCrystalToAddDb(DBCrystal crystalInfo);
        Task CompleteCrystalToAddDb(string cifFilePath);
    }
}
