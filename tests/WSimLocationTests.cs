using System.Diagnostics;
using System.Windows.Forms;
using Xunit;

using CyriNo.Imadoko;

namespace CyriNo.Imadoko.Tests
{
	public class WSimLocationTests
	{
		[Fact]
		public void LocationIsReceivedFromTheModuleAndThePortIsClosed()
		{
			Process wsim = StandIns.StartWSim( StandIns.Latitude );
			try
			{
				using( Form form = new Form() )
				using( WSimLocation location = new WSimLocation( form ) )
				{
					form.Show();
					int received = 0;
					LocationReceiveEventArgs args = null;
					location.LocationReceived += delegate( object sender, LocationReceiveEventArgs e ) { received++; args = e; };
					location.BeginLocationSearch();
					// Waiting for the port to close as well confirms that the search closes the
					// port after reporting, and exactly one event must have arrived.
					StandIns.WaitFor( () => received > 0 && !location.PortIsOpen );

					Assert.Equal( 1, received );
					Assert.Equal( StandIns.Latitude, args.Latitude );
					Assert.Equal( StandIns.Longitude, args.Longitude );
					Assert.Equal( StandIns.PostalCode, args.PostalCode );
				}
			}
			finally
			{
				StandIns.Stop( wsim );
			}
		}

		[Fact]
		public void ModuleHangingUpRaisesErrorReceived()
		{
			// The head command reads and discards nine bytes and then exits, which ends the socat
			// link without any reply.
			Process wsim = StandIns.StartCom1( "socat", "PTY,link=COM1,raw,echo=0 SYSTEM:\"head -c 9 >/dev/null\"" );
			try
			{
				using( Form form = new Form() )
				using( WSimLocation location = new WSimLocation( form ) )
				{
					form.Show();
					bool error = false;
					location.ErrorReceived += delegate { error = true; };
					location.BeginLocationSearch();
					StandIns.WaitFor( () => error );
				}
			}
			finally
			{
				StandIns.Stop( wsim );
			}
		}
	}
}
