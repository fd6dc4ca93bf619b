/*
 * Declares five static generator instances, but both NextId and Reset throw
 * InvalidOperationException, so any call to either fails at run time.
 */
using System;

namespace Ilrun
{
	internal class DebugIdGenerator
	{
		public static readonly DebugIdGenerator Slots = new DebugIdGenerator();
		public static readonly DebugIdGenerator FakeValues = new DebugIdGenerator();
		public static readonly DebugIdGenerator CorValues = new DebugIdGenerator();
		public static readonly DebugIdGenerator Properties = new DebugIdGenerator();
		public static readonly DebugIdGenerator PropertyEnums = new DebugIdGenerator();

		public int NextId
		{
			get
			{
				throw new System.InvalidOperationException("DebugIdGenerator: Shouldn't use this class in retail builds");
			}
		}

		public static void Reset()
		{
			throw new System.InvalidOperationException("DebugIdGenerator::Reset() called in retail build");
		}
	}
}
