namespace EvveTra.Studio.Model
{
}
