/*
 * Carries the results of a simulation run to event handlers, either as one result built from its
 * parts or as a copy of a given array.
 */
using System;
using MPReplay.Business;

namespace MPSimulator.Business
{
	public class SimulationResultEventArgs : EventArgs
	{
		public ExecutionResult[] Results { get; private set; }

		public SimulationResultEventArgs(bool result, Exception error, DateTime executionStart, DateTime executionEnd)
		{
            Results = new[]
			    {
				    new ExecutionResult
					    {
						    // A single result built here always gets ResultId 0.
						    ResultId = 0,
						    Result = result,
						    Error = error,
						    ExecutionStart = executionStart,
						    ExecutionEnd = executionEnd
					    }
			    };
		}

		public SimulationResultEventArgs(ExecutionResult[] results)
		{
            // Clone copies the array but not the ExecutionResult objects it holds.
            this.Results = (ExecutionResult[])results.Clone();
		}
	}
}
