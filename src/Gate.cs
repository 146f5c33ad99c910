using System;

namespace CSFSLaunch2
{
	/// <summary>
	/// This class holds the data from the airport xml file.
	/// </summary>
	public class Gate
	{
		/// <summary>
		/// data must hold at least three '|'-separated fields, in the order lat, lon, heading.
		/// Fewer fields throw IndexOutOfRangeException.
		/// </summary>
		public Gate(string name, string data)
		{
			this.name = name;
			string[] sArray = data.Split(new Char [] {'|'}) ;
			lat = sArray[0];
			lon = sArray[1];
			heading = sArray[2];
		}
		
		public string name;
		public string lat;
		public string lon;
		public string heading;

		/// <summary>
		/// Returns the name so that list controls show the gate by its name.
		/// </summary>
		public override string ToString()
		{
			return name;
		}
	}
}
