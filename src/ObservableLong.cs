/*
 * Observable long that JSON reads and writes as a plain number.
 */
using Newtonsoft.Json;

[JsonConverter(typeof(ObservableJsonConverter))]
public class ObservableLong : Observable<long>
{
}
