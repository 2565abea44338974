using System;
using Xunit;

namespace GDPRTool.Tests
{
    public class ConnectionTests
    {
        public ConnectionTests() { StandIn.Reset(); }

        [Fact]
        public void OperatorIsLetIn()
        {
            StandIn.AddOperator();
            Assert.True(Global.TestConnection(), Global.LastError);
            Assert.Equal("Ada Admin", DB.CurrentName);
        }

        [Fact]
        public void OthersAreRefusedAndTheAttemptAudited()
        {
            // The login's row exists, but without the security level that the tool asks for.
            StandIn.Exec("INSERT INTO LR_Staff (StaffId, FirstName, LastName, Username, SecurityLevel, IsActive) VALUES (2, 'Bo', 'Teacher', @p0, 2, 'Y')", DB.CurrentUsername);
            Assert.False(Global.TestConnection());
            Assert.Equal("You do not have sufficient permission to run this tool", Global.LastError);
            Assert.Equal(1, Convert.ToInt32(StandIn.Scalar("SELECT COUNT(*) FROM GDPR_AuditLog WHERE AuditNotes = @p0", "Unauthorised attempt to run tool by [" + DB.CurrentUsername + "]")));
        }

        [Fact]
        public void WrongServerIsAConnectionError()
        {
            // With this address the failure must come from opening the connection. The message
            // therefore carries the connection-error prefix, not a permission message.
            Global.SQLServer = "localhost,1";
            Assert.False(Global.TestConnection());
            Assert.StartsWith("SQL Connection Error:", Global.LastError);
        }
    }
}
