/*
 * Declares a loader whose LoadData returns an IEnumerator, so it can run as a coroutine.
 */
using System.Collections;
using System.Collections.Generic;

using CsvHelper;
using CsvHelper.Configuration;

using IdleEngine.Models;

public interface ICSVLoadingManager
{
    IEnumerator LoadData();
}
