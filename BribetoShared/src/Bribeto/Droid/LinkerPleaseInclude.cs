/*
 * Empty class; the file declares no members and only imports System.Net.Http and Newtonsoft.Json.
 */
using System.Net.Http;
using Newtonsoft.Json;

namespace Bribeto.Droid
{
	public class LinkerPleaseInclude
	{
	}
}
