/*
 * Observable bool that JSON reads and writes as plain true/false.
 */
using Newtonsoft.Json;

[JsonConverter(typeof(ObservableJsonConverter))]
public class ObservableBool : Observable<bool>
{
}
