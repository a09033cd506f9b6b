/*
 * A snake that also carries the network endpoint it is reached at.
 */
using System.Net;

namespace Snake
{
	class SnakeClient : Snake
	{
		public EndPoint endPoint;
	}
}
