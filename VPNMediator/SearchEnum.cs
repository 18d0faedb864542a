/*
 * Lists the search modes a Mediator can be given through Type or Start.
 */
namespace VPNMediator
{
	public enum SearchEnum
	{
		SrchUDPSingle,
		SrchUDPDouble,
		SrchNetInfo
	}
}
