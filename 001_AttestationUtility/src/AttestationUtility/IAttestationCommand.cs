/*
 * Command contract: Parse gets the arguments after the command name, then Run returns the exit
 * code.
 */
namespace AttestationUtility {
    
    
    internal interface IAttestationCommand {
        
        void Parse(string[] args);
        
        uint Run();
    }
}
