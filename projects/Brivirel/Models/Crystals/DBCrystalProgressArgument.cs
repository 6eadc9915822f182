/*
 * Bundles queues of crystals, messages and alerts with an operation code, so one value describes a
 * batch of database crystal work and its reported status.
 */
using System.Collections.Generic;
using Pelrenia.CIF;

namespace Brivirel.Models.Crystals;


public struct DBCrystalProgressArgument(
    Queue<DBCrystal> crystals, 
    Queue<string> messages, 
    Queue<string> alerts, 
    DBCrystalProgressArgument.DBOperations operation) 
{
    /// <summary>
    /// Queues are reference types, so copies of this struct share the same queues.
    /// </summary>
    public Queue<DBCrystal> Crystals = crystals;
    public Queue<string> Messages = messages;
    public Queue<string> Alerts = alerts;
    public DBOperations Operation = operation;

    /// <summary>
    /// Explicit byte values keep each code fixed if members are reordered.
    /// </summary>
    public enum DBOperations : byte
    {
        Remove = 0,
        Add = 1,
        Update = 2,
        AddFromFile = 3,
        Warning = 4,
        Error = 5,
        DBFinish = 6,
        Reading = 7
    }
}
