// Stand-in for the host: placeholder
namespace PELTELOR.ElreVia { class HostProgram { static void Main() { } } }
namespace PELTELOR.ElreVia.MessageService { class HostMessageService { } }
