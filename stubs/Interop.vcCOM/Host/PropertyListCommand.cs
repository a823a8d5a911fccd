// Stand-in for a command of the host application (the 3D host cannot be had here): its parameters
// (Param_1, Param_2, ...) are a property list; execute() runs the handler its creator gives.
using System;

namespace vcCOM.Host
{
	public class Command : PropertyList, IvcCommand
	{
		private Action<Command> handler;

		public Command(Action<Command> handler)
		{
			this.handler = handler;
		}

		public void execute()
		{
			handler(this);
		}
	}
}
