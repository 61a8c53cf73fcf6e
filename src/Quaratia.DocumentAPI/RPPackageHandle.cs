/*
 * Package identity as a Guid record struct; equality compares the Guid.
 */
using System;

namespace Quaratia.DocumentAPI
{
	public readonly record struct RPPackageHandle(Guid Value);
}
