// Stand-in for the interaction evaluator: evaluates nothing; the trap it returns disposes the trappers handed to it.
using System;
using System.Collections.Generic;
using Quaratia.Linq.Collections;

namespace Quaratia.DocumentAPI
{
	public class RPIxEvaluator
	{
		public static RPIxEvaluator Create(bool includeMasters)
		{
			return new RPIxEvaluator();
		}

		public IDisposable TrapEval(RPDiagramPackage package, List<IDisposable> trappers, AxSet<RPPackageHandle> excludedMasters)
		{
			return new Trap(trappers);
		}

		private class Trap : IDisposable
		{
			private readonly List<IDisposable> _Trappers;

			public Trap(List<IDisposable> trappers)
			{
				_Trappers = trappers;
			}

			public void Dispose()
			{
				foreach (var trapper in _Trappers)
					trapper?.Dispose();
			}
		}
	}
}
