/*
 * An AggregateException subtype that adds no members of its own.
 */
using System;

namespace Quaratia.Generators
{
	public class PackageAggregateException : AggregateException
	{
	}
}
