/*
 * Models a JSON message that holds just its Method name.
 */
namespace BWireless.Json
{
    class BaseJson
    {
        public string Method { get; set; }
    }
}
