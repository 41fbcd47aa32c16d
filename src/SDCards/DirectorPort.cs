/*
 * Models one port on a director as an observable object, where each generated property raises
 * change notifications, including for the derived description properties that depend on it. The
 * copy constructor and CopyNetworkInfo copy state from another port. The speed and network
 * descriptions look up their text through NetworkPreferences.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;

namespace ZenriVel.DotNetShared.SDCards
{

	[CLSCompliant(false)]
	public partial class DirectorPort : ObservableObject
	{
		[ObservableProperty]
		[NotifyPropertyChangedFor(nameof(DirectorName))]
		[NotifyPropertyChangedFor(nameof(IsRemoveable))]
		private int directorNumber;

		[ObservableProperty]
		private bool isRemoveable;

		[ObservableProperty]
		private int portNumber;

		[ObservableProperty]
		[NotifyPropertyChangedFor(nameof(NetworkDesc))]
		[NotifyPropertyChangedFor(nameof(SpeedDesc))]
		private PortProtocol portProtocol;

		[ObservableProperty]
		[NotifyPropertyChangedFor(nameof(SpeedDesc))]
		private RALLEREXNetworkSpeed portSpeed;

		[ObservableProperty]
		private string comment;

		[ObservableProperty]
		[NotifyPropertyChangedFor(nameof(NetworkDesc))]
		private int sequenceNetwork;

		[ObservableProperty]
		private bool requiresELOR;

		public DirectorPort()
		{
		}

		/// <summary>
		/// Copies every setting except IsRemoveable, which keeps its default of false.
		/// </summary>
		public DirectorPort(DirectorPort other)
		{
			DirectorNumber = other.DirectorNumber;
			PortNumber = other.PortNumber;
			PortProtocol = other.PortProtocol;
			PortSpeed = other.PortSpeed;
			Comment = other.Comment;
			SequenceNetwork = other.SequenceNetwork;
			RequiresELOR = other.RequiresELOR;
		}

		public string DirectorName => $"Director {DirectorNumber}";
		/// <summary>
		/// Orders ports by director and then by port, for example director 3 port 7 gives 307.
		/// </summary>
		public int SortCode => (DirectorNumber * 100) + PortNumber;


		/// <summary>
		/// DMX has a fixed speed label, while Link and any other protocol give an empty string.
		/// </summary>
		public string SpeedDesc => PortProtocol switch
		{
			PortProtocol.DMX => "250K",
			PortProtocol.RALLEREX => NetworkPreferences.ToSpeedDesc(PortSpeed),
			PortProtocol.ELOR => NetworkPreferences.ToSpeedDesc(PortSpeed),
			_ => string.Empty,
		};

		/// <summary>
		/// ELOR ports count as RALLEREX devices.
		/// </summary>
		public RALLEREXDeviceType DeviceType => PortProtocol switch
		{
			PortProtocol.DMX => RALLEREXDeviceType.DMX,
			PortProtocol.RALLEREX => RALLEREXDeviceType.RALLEREX,
			PortProtocol.ELOR => RALLEREXDeviceType.RALLEREX,
			_ => RALLEREXDeviceType.None,
		};

		/// <summary>
		/// DMX ports show their universe number, for example sequence network 5 gives "Univ 5".
		/// RALLEREX and ELOR ports share the same network name lookup.
		/// </summary>
		public string NetworkDesc => PortProtocol switch
		{
			PortProtocol.DMX => $"Univ {SequenceNetwork}",
			PortProtocol.RALLEREX => NetworkPreferences.Instance.GetRallerexNetName(SequenceNetwork),
			PortProtocol.ELOR => NetworkPreferences.Instance.GetRallerexNetName(SequenceNetwork),
			PortProtocol.Link => "Link to other directors",
			_ => "Unassigned",
		};

		public override string ToString()
			=> $"Port {PortNumber} {NetworkDesc} {PortProtocol} {SpeedDesc}";

		/// <summary>
		/// Copies everything except DirectorNumber and PortNumber, so this port keeps its place
		/// while taking on another port's network setup.
		/// </summary>
		public void CopyNetworkInfo(DirectorPort other)
		{
			PortProtocol = other.PortProtocol;
			PortSpeed = other.PortSpeed;
			Comment = other.Comment;
			SequenceNetwork = other.SequenceNetwork;
			RequiresELOR = other.RequiresELOR;
		}
	}
}
