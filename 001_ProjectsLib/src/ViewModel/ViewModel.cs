// App imports this namespace; nothing in it is called, so it holds no type.
namespace ProjectsLib.ViewModel
{
}
