// Stand-in for the request/response model of AWSSDK.SimpleDB (not served by any registry): only the members the
// SimpleDB provider calls, with the shapes of the real SDK.
using System.Collections.Generic;

namespace Amazon.SimpleDB.Model
{
    public class Attribute
    {
        public Attribute() { }
        public Attribute(string name, string value) { Name = name; Value = value; }
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class Item
    {
        public Item() { Attributes = new List<Attribute>(); }
        public Item(string name, List<Attribute> attributes) { Name = name; Attributes = attributes; }
        public string Name { get; set; }
        public List<Attribute> Attributes { get; set; }
    }

    public class ReplaceableAttribute
    {
        public ReplaceableAttribute() { }
        public ReplaceableAttribute(string name, string value, bool replace) { Name = name; Value = value; Replace = replace; }
        public string Name { get; set; }
        public string Value { get; set; }
        public bool Replace { get; set; }
    }

    public class ReplaceableItem
    {
        public ReplaceableItem() { Attributes = new List<ReplaceableAttribute>(); }
        public ReplaceableItem(string name, List<ReplaceableAttribute> attributes) { Name = name; Attributes = attributes; }
        public string Name { get; set; }
        public List<ReplaceableAttribute> Attributes { get; set; }
    }

    public class DeletableItem
    {
        public DeletableItem() { Attributes = new List<Attribute>(); }
        public DeletableItem(string name, List<Attribute> attributes) { Name = name; Attributes = attributes ?? new List<Attribute>(); }
        public string Name { get; set; }
        public List<Attribute> Attributes { get; set; }
    }

    public class CreateDomainRequest
    {
        public CreateDomainRequest() { }
        public CreateDomainRequest(string domainName) { DomainName = domainName; }
        public string DomainName { get; set; }
    }

    public class CreateDomainResponse { }

    public class ListDomainsRequest
    {
        public int MaxNumberOfDomains { get; set; }
        public string NextToken { get; set; }
    }

    public class ListDomainsResponse
    {
        public List<string> DomainNames { get; set; } = new List<string>();
        public string NextToken { get; set; }
    }

    public class SelectRequest
    {
        public SelectRequest() { }
        public SelectRequest(string selectExpression) { SelectExpression = selectExpression; }
        public string SelectExpression { get; set; }
        public string NextToken { get; set; }
    }

    public class SelectResponse
    {
        public List<Item> Items { get; set; } = new List<Item>();
        public string NextToken { get; set; }
    }

    public class BatchPutAttributesRequest
    {
        public BatchPutAttributesRequest() { Items = new List<ReplaceableItem>(); }
        public BatchPutAttributesRequest(string domainName, List<ReplaceableItem> items) { DomainName = domainName; Items = items; }
        public string DomainName { get; set; }
        public List<ReplaceableItem> Items { get; set; }
    }

    public class BatchPutAttributesResponse { }

    public class BatchDeleteAttributesRequest
    {
        public BatchDeleteAttributesRequest() { Items = new List<DeletableItem>(); }
        public BatchDeleteAttributesRequest(string domainName, List<DeletableItem> items) { DomainName = domainName; Items = items; }
        public string DomainName { get; set; }
        public List<DeletableItem> Items { get; set; }
    }

    public class BatchDeleteAttributesResponse { }
}
