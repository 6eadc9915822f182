/*
 * Builds a JobRunner from the caller's terminal and live-update callbacks plus the run persistence
 * and run-history recorder resolved from the constant container.
 */
using System;
using BaseLibrary.DependencyInjection;
using Brivirel.Models.Job;
using Pelrenia;
using Pelrenia.Runs;

namespace Brivirel.Business.Main;

/// <summary>Builds the <see cref="JobRunner"/> with the persistence and run-history services from the container.</summary>
public sealed class JobRunnerFactory : IJobRunnerFactory
{
	public IJobRunner Create(
		Action<PelreniaProgressArgument> terminalUpdate,
		Action<string, PelreniaChartData>? liveUpdate = null)
	{
		// With no container both services stay null, so JobRunner falls back to a new
		// WorkRunPersistence and records no run history.
		var persistence = Locator.ConstantContainer?.Resolve<IWorkRunPersistence>();
		var runHistory = Locator.ConstantContainer?.Resolve<IRunHistoryRecorder>();
		return new JobRunner(terminalUpdate, liveUpdate, persistence: persistence, runHistory: runHistory);
	}
}
