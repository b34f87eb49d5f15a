using System.Text.Json.Nodes;
using DaldeVel.Tests.Support;
using static DaldeVel.Tests.Support.PhoneRun;
using SkiaSharp;
using Xunit;

namespace DaldeVel.Tests.Jobs;

/// <summary>
/// The account and start jobs (J1-J5, J17-J21), each run from its start on the phone against the
/// backend stand-in, with the harmless mistakes the job names, asserting on the screens the user
/// saw and on what the backend then holds.
/// </summary>
public class AccountJobsTests
{
    const string Senha123 = "e7d80ffeefa212b7c5c55700e4f7193e"; // MD5, as the app sends and stores it
    const string Searching = "gps -23.5614 -46.6559\ntoggle Ativar\nyes\n"; // delivery mode on at MASP

    static List<string> Requests(ServerFixture s, string endpoint) =>
        s.GetState("log").AsArray().Select(l => (string)l).Where(l => l.Contains("/mobile/v2/" + endpoint + ".php")).ToList();

    static JsonNode User(ServerFixture s, string email) =>
        s.GetState("users").AsArray().Single(u => (string)u["Email"] == email);

    static string StoredLogin(string home) => File.ReadAllText(Path.Combine(home, ".daldevel", "securestorage.json"));

    /// <summary>A picture for the phone's camera.</summary>
    static string Photo()
    {
        var path = Path.Combine(Path.GetTempPath(), $"daldevel-face-{Guid.NewGuid():N}.png");
        using var bitmap = new SKBitmap(80, 60);
        bitmap.Erase(SKColors.Peru);
        using var file = File.Create(path);
        bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
        return path;
    }

    [Fact]
    public void J1_login_alerts_each_mistake_offers_the_unfinished_account_its_sign_up_and_opens_home()
    {
        using var s = new ServerFixture();
        var output = Script(s, "tap Login\nyes\ntype Email carlos\ntap Login\nyes\ntype Email carlos@daldevel.test\ntap Login\nyes\n"
            + "type Senha errada1\ntap Login\nyes\n" + LogIn("bruno@daldevel.test") + "yes\n"
            + "type Senha senha123\ntype Confirme senha123\ntap Avançar\nback\n" + LogIn());

        var login = After(output, "tap Login");
        Assert.Contains("Versão: 2.3.1", login);
        Assert.Contains("ALERT Oops: Você precisa inserir um e-mail válido.", login);
        Assert.Contains("ALERT Oops: Você precisa inserir um e-mail válido.", After(output, "tap Login", 2));
        Assert.Contains("ALERT Oops: Você precisa inserir sua senha.", After(output, "tap Login", 3));
        Assert.Contains("ALERT Zeta Express: Usuário não encontrado", After(output, "tap Login", 4));
        Assert.Contains("[Senha: ]", After(output, "yes", 4));
        Assert.Contains("ALERT Ooops: Sua conta não está concluida ainda", After(output, "tap Login", 5));
        var wizard = After(output, "yes", 5);
        Assert.Contains("[Nome*: Bruno Costa]", wizard);
        Assert.Contains("[Email*: bruno@daldevel.test]", wizard);
        Assert.Contains("== Endereço ==", After(output, "tap Avançar"));
        Assert.Contains("== Inativo - Honda CG 160 ==", After(output, "tap Login", 6));

        // Bruno's own unfinished account took the first part; only typed logins with @ and a password reached the server.
        Assert.Contains(Requests(s, "createaccount-parts"), l => l.Contains("user={id:3,") && l.Contains("etapa=1"));
        Assert.Equal(4, (int)User(s, "bruno@daldevel.test")["Conta_status"]);
        var logins = Requests(s, "login");
        Assert.Equal(3, logins.Count);
        Assert.Contains($"email=carlos@daldevel.test pass={Senha123} tipo=3 versao=231 autologin=False -> 200 {{Id:1", logins[2]);
    }

    [Fact]
    public void J2_a_stored_login_opens_home_by_itself_and_one_the_server_does_not_know_is_deleted()
    {
        using var s = new ServerFixture();
        var home = PhoneRun.NewHome();
        Script(s, LogIn(), home);
        var second = Script(s, "screen\n", home);
        Assert.Contains("== Inativo - Honda CG 160 ==", After(second, "screen"));

        // The password changed elsewhere: the hash kept on the phone is no longer the account's.
        var stored = Path.Combine(home, ".daldevel", "securestorage.json");
        File.WriteAllText(stored, File.ReadAllText(stored).Replace(Senha123, "0123456789abcdef0123456789abcdef"));
        var third = Script(s, "yes\n", home);
        Assert.Contains("ALERT Ooops: Não foi localizado o seu cadastro, você precisará realizar o login novamente", third);
        Assert.Contains("[Email: carlos@daldevel.test]", After(third, "yes"));
        Assert.DoesNotContain("carlos", StoredLogin(home));

        var logins = Requests(s, "login");
        Assert.Equal(3, logins.Count);
        Assert.Contains($"pass={Senha123} tipo=3 versao=231 autologin=True -> 200 {{Id:1", logins[1]);
        Assert.Contains("autologin=True -> 200 (empty)", logins[2]);
    }

    [Fact]
    public void J3_password_recovery_asks_for_the_email_then_asks_the_server()
    {
        using var s = new ServerFixture();
        var output = Script(s, "tap Recuperar senha\nyes\ntype Email carlos@daldevel.test\ntap Recuperar senha\nyes\n");

        Assert.Contains("ALERT Ooops: Escreva o email no campo de email", After(output, "tap Recuperar senha"));
        Assert.Contains("ALERT Zeta Express: Verifique seu email e siga as instruções", After(output, "tap Recuperar senha", 2));
        var asked = Assert.Single(s.GetState("events").AsArray(), e => (string)e["Tipo"] == "recuperacao");
        Assert.Equal("carlos@daldevel.test", (string)asked["Texto"]);
    }

    [Fact]
    public void J4_the_sign_up_wizard_saves_each_step_checks_each_mistake_and_leaves_the_account_awaiting_approval()
    {
        using var s = new ServerFixture();
        var output = Script(s, "tap Criar Conta\ntap Avançar\nyes\n"
            + "type Nome Maria Teste\ntype Celular 11977776666\ntype Email carlos@daldevel.test\ntype Senha 123\ntype Confirme 123\ntap Avançar\nyes\n"
            + "type Senha segredo1\ntype Confirme segredo2\ntap Avançar\nyes\ntype Confirme segredo1\ntap Avançar\nyes\n"
            + "type Email maria@daldevel.test\ntap Avançar\n"
            + "type CEP 99999999\nunfocus CEP\nyes\ntype CEP 01310100\nunfocus CEP\ntype Numero 200\ntap Avançar\n"
            + $"type CPF 12345678909\ntype RG 223334445\ntype CNH 11122233344\ncamera {Photo()}\ntap Tire uma foto\ntap Foto da CNH\nwait 1\n"
            + "tap Avançar\nyes\ntype CPF 71428793860\ntap Avançar\n"
            + "type Banco 341\ntype Agência 1234\ntype Conta 55555\ntap Avançar\ntype Razão Social Maria Entregas ME\ntap Avançar\n"
            + "tap Li e Concordo\nno\nyes\n");

        Assert.Contains("ALERT Campos importantes ficaram em branco", After(output, "tap Avançar"));
        Assert.Contains("ALERT Ooops: Sua senha deve conter pelo menos 6 caracteres", After(output, "tap Avançar", 2));
        Assert.Contains("ALERT Ooops: As senhas não coincidem.", After(output, "tap Avançar", 3));
        Assert.Contains("ALERT Ooops: Email ou CPF já cadastrado", After(output, "tap Avançar", 4));
        Assert.Contains("ALERT Ooops: Não foi possível encontrar esse CEP", After(output, "unfocus CEP"));
        var address = After(output, "unfocus CEP", 2);
        Assert.Contains("[Rua: Avenida Paulista]", address);
        Assert.Contains("<Estado: SP>", address);
        Assert.Contains("ALERT Ooops: Email ou CPF já cadastrado", After(output, "tap Avançar", 7));
        Assert.Contains("== TermoView ==", After(output, "tap Avançar", 10));
        Assert.Contains("ALERT Quase tudo pronto: Deseja cadastrar seu veículo agora?", After(output, "tap Li e Concordo"));
        Assert.Contains("ALERT Lembre-se!: Você precisa ter um veículo ativo", After(output, "yes", 7));
        Assert.DoesNotContain("CapturePhotoAsync THREW", output); // the head's resize took both photos

        var maria = User(s, "maria@daldevel.test");
        Assert.Equal(0, (int)maria["Conta_status"]);
        Assert.Equal(1, (int)maria["Termo"]);
        Assert.Equal("714.287.938-60", (string)maria["Pf_cpf"]);
        Assert.Equal("Avenida Paulista", (string)maria["Endereco"]);
        Assert.Equal(55555, (int)maria["Banco_conta"]);
        Assert.Equal("Maria Entregas ME", (string)maria["pj_rasao_social"]);
        var uploads = s.GetState("uploads").AsArray().Select(u => (string)u["Name"]).ToList();
        Assert.Contains($"p-{maria["Id"]}.jpg", uploads);
        Assert.Contains($"cnh-{maria["Id"]}.jpg", uploads);
    }

    [Fact]
    public void J5_the_one_page_sign_up_opened_by_its_link_creates_the_account_and_stores_its_login()
    {
        using var s = new ServerFixture();
        var home = PhoneRun.NewHome();
        var output = Script(s, LogIn() + "link app://daldevel/CriarContaView\ntap Finalizar\nyes\n"
            + "type Nome Paula Nova\ntype CPF 52998224725\ntype RG 334445556\ntype CNH 22233344455\ntype Razão Social Paula ME\ntype Celular 11966665555\n"
            + "type Email paula@daldevel.test\ntype Senha abc\ntype Confirme abc\ntap Finalizar\nyes\n"
            + "type Senha segredo9\ntype Confirme segredo9\ntap Finalizar\nyes\n"
            + $"camera {Photo()}\ntap Tire uma foto\ntap Foto da CNH\nwait 1\ntap Finalizar\nyes\n"
            + "type CPF 86288366757\ntap Finalizar\nno\nyes\n", home);

        Assert.Contains("== Criar Conta ==", After(output, "link app://daldevel/CriarContaView"));
        Assert.Contains("ALERT Campos importantes ficaram em branco", After(output, "tap Finalizar"));
        Assert.Contains("== Bem-Vindo Paula ==", After(output, "type Nome Paula Nova"));
        Assert.Contains("ALERT Ooops: Sua senha deve conter pelo menos 6 caracteres", After(output, "tap Finalizar", 2));
        Assert.Contains("[Senha*: ]", After(output, "yes", 2)); // the short password is cleared on the screen too
        Assert.Contains("ALERT Ooops: Você precisa inserir uma foto para seu perfil", After(output, "tap Finalizar", 3));
        Assert.Contains("ALERT Ooops: Email ou CPF já cadastrado", After(output, "tap Finalizar", 4));
        Assert.Contains("ALERT Quase tudo pronto: Deseja cadastrar seu veículo agora?", After(output, "tap Finalizar", 5));

        var paula = User(s, "paula@daldevel.test");
        Assert.Equal("862.883.667-57", (string)paula["Pf_cpf"]);
        Assert.Equal(3, (int)paula["Tipo_usuario"]);
        Assert.Equal("Paula ME", (string)paula["pj_rasao_social"]);
        Assert.Contains($"cnh-{paula["Id"]}.jpg", s.GetState("uploads").AsArray().Select(u => (string)u["Name"]));

        // The next start logs the new account in by itself.
        Script(s, "screen\n", home);
        Assert.Contains($"email=paula@daldevel.test pass={paula["Senha"]} tipo=3 versao=231 autologin=True -> 200 {{Id:{paula["Id"]}",
            Requests(s, "login").Last());
    }

    [Fact]
    public void J17_logout_asks_then_turns_delivery_mode_off_and_forgets_the_login_and_the_local_settings()
    {
        using var s = new ServerFixture();
        var home = PhoneRun.NewHome();
        var output = Script(s, LogIn() + "link app://daldevel/AjustesView\ntoggle Abrir\nback\n" + Searching
            + "menu\ntap Encerrar sessão\nno\ntap Encerrar sessão\nyes\nnotifications\n", home);
        Assert.Contains("ALERT Tem certeza?: Você está preste a sair da sua conta", After(output, "tap Encerrar sessão"));
        Assert.Contains("== Menu ==", After(output, "no"));
        var logout = After(output, "yes", 2);
        Assert.Contains("[service] ServLocation stopped", logout);
        Assert.Contains("== Login ==", logout);
        Assert.DoesNotContain("Modo Entregador", After(output, "notifications"));

        var next = Script(s, "screen\n" + LogIn() + "link app://daldevel/AjustesView\n", home);
        Assert.Contains("[Email: ]", After(next, "screen"));
        Assert.Contains("[on] Abrir aplicativo quando tiver uma nova entrega?", After(next, "link app://daldevel/AjustesView"));
        Assert.DoesNotContain(Requests(s, "login"), l => l.Contains("autologin=True"));
    }

    [Fact]
    public void J18_shortcuts_are_added_once_and_links_open_their_screens_also_when_they_come_before_login()
    {
        using var s = new ServerFixture();
        var home = PhoneRun.NewHome();
        var output = Script(s, "link app://daldevel/GanhosView\n" + LogIn() + "back\nshortcut Minhas Entregas\nback\n"
            + "link app://daldevel/MinhaContaView\nback\nlink app://daldevel/AjustesView\ntoggle Abrir\nback\nlink app://daldevel/AjustesView\nback\n"
            + Searching + "link app://daldevel/del102\n", home);

        Assert.Contains("== Login ==", After(output, "link app://daldevel/GanhosView"));
        Assert.Contains("== Meus Ganhos ==", After(output, "tap Login"));
        Assert.Contains("== Minhas entregas ==", After(output, "shortcut Minhas Entregas"));
        Assert.Contains("== MinhaContaView ==", After(output, "link app://daldevel/MinhaContaView"));
        Assert.Contains("[on] Abrir aplicativo", After(output, "link app://daldevel/AjustesView"));
        Assert.Contains("[off] Abrir aplicativo", After(output, "link app://daldevel/AjustesView", 2));
        var offer = After(output, "link app://daldevel/del102");
        Assert.Contains("Para: Farmácia Consolação", offer);
        Assert.Contains("[marker] store.png ID:102", offer);
        Assert.Contains(Requests(s, "getnewdelivery"), l => l.Contains("id=102") && l.Contains("{Id:102"));

        var again = After(Script(s, "shortcuts\n", home), "shortcuts");
        Assert.Equal(2, again.Split('\n').Count(l => l.StartsWith("[shortcut] ")));
        Assert.Contains("[shortcut] Meus Ganhos: Conferir meus ganhos (app://daldevel/GanhosView)", again);
        Assert.Contains("[shortcut] Minhas Entregas: Conferir minhas entregas (app://daldevel/HistoricoView)", again);
    }

    [Fact]
    public void J19_the_push_token_goes_to_the_server_after_login_and_on_refresh_and_searching_subscribes_the_topics()
    {
        using var s = new ServerFixture();
        var output = Script(s, LogIn() + "token\n" + Searching);

        var sent = Requests(s, "uppushid").Select(l => l.Split(" push=")[1].Split("...")[0]).ToList();
        Assert.Equal(2, sent.Count);
        Assert.NotEqual(sent[0], sent[1]);
        Assert.StartsWith(sent[1], (string)User(s, "carlos@daldevel.test")["Id_push"]);
        var searching = After(output, "yes");
        foreach (var topic in new[] { "NewDelivery", "DeliverymanR1", "ActiveDeliveryman" })
            Assert.Contains("[push] subscribed " + topic, searching);
    }

    [Fact]
    public void J20_back_on_home_asks_once_and_a_second_press_within_two_seconds_leaves_and_stops_the_service()
    {
        using var s = new ServerFixture();
        var output = Script(s, LogIn() + Searching + "back\nwait 2.5\nback\nback\n");

        Assert.Contains("[service] ServLocation started", After(output, "yes"));
        Assert.Contains("[toast] Precione novamente para sair", After(output, "back"));
        Assert.Contains("== Buscando ==", After(output, "back"));
        // Too slow: asked again.
        Assert.Contains("[toast] Precione novamente para sair", After(output, "back", 2));
        var left = After(output, "back", 3);
        Assert.Contains("[toast] Modo entregador sendo encerrado. Até logo", left);
        Assert.Equal("[service] ServLocation stopped", left.Split('\n').Last(l => l.StartsWith("[service] ")));
        Assert.Contains("[phone] the app's activity finished", left);
        Assert.NotEmpty(Requests(s, "getnewdelivery"));
    }

    [Fact]
    public void J21_the_head_starts_channels_and_push_then_the_app_uses_its_services()
    {
        using var s = new ServerFixture();
        var output = Script(s, LogIn() + "gps off\ntoggle Ativar\nyes\nyes\ngps on\ngps -23.5614 -46.6559\ntoggle Ativar\nback\n");

        var start = output[..output.IndexOf("== Login ==")];
        Assert.Contains("[notification] channel Entregas (Max)", start);
        Assert.Contains("[notification] channel Geral (Default)", start);
        Assert.Single(Requests(s, "uppushid"), l => l.Contains("id=1 push="));
        Assert.Contains("[settings] android.settings.LOCATION_SOURCE_SETTINGS", After(output, "yes", 2));
        var searching = After(output, "toggle Ativar", 2);
        Assert.Contains("[service] ServLocation started", searching);
        Assert.Contains("[sound] bmoto", searching);
        Assert.Contains("[toast] Precione novamente para sair", After(output, "back"));
    }
}
