/*
 * Observable string that JSON reads and writes as a plain string.
 */
using Newtonsoft.Json;

[JsonConverter(typeof(ObservableJsonConverter))]
public class ObservableString : Observable<string>
{
}
