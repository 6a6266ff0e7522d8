/*
 * Takes a base Uri, resolves names to ProjectItem values and indexes to ConnectionDetails.
 */
using Belverel.DataSync.Security;
using System;
using System.Security.Cryptography;

internal interface IResourceResolver
{
	void SetBaseAddress(Uri address);

	ProjectItem ResolveResource(string name);

	ConnectionDetails ResolveIndex(int index);
}
