import os, shutil, socket, sqlite3, subprocess, time
import pytest

ROOT = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))
ROWS = [(41, 'c41', 'f41'), (42, 'c42', 'f42'), (43, 'c43', 'f43')]
PAGE = "<html>\r\n<script>\n    var $pageID = '42';\n</script>\n<p>caf\u00e9</p>\n"


@pytest.fixture
def run(tmp_path):
    db = str(tmp_path / 'db.sqlite')
    with sqlite3.connect(db) as connection:
        connection.execute('CREATE TABLE CompositePages (ID int PRIMARY KEY, PageContent ntext, PageFooter ntext)')
        connection.executemany('INSERT INTO CompositePages VALUES (?, ?, ?)', ROWS)
    probe = socket.socket()
    probe.bind(('127.0.0.1', 0))
    port = probe.getsockname()[1]
    probe.close()
    server = subprocess.Popen(['python3', os.path.join(ROOT, 'stubs', 'sqlserver.py'), str(port), db])
    while socket.socket().connect_ex(('127.0.0.1', port)):
        time.sleep(0.1)
    shutil.copytree(os.path.join(ROOT, 'out'), tmp_path / 'bin')
    config = tmp_path / 'bin' / 'Program.exe.config'
    config.write_text(config.read_text().replace('10.92.0.197', '127.0.0.1,%d' % port))
    pages = tmp_path / 'pages'
    pages.mkdir()

    def run(text, *args):
        (pages / args[0]).write_bytes(text.encode())
        output = subprocess.run(['mono', str(tmp_path / 'bin' / 'Program.exe')] + list(args), cwd=pages,
                                env=dict(os.environ, MONO_IOMAP='all'), capture_output=True, text=True, timeout=120).stdout
        return output, sqlite3.connect(db).execute('SELECT * FROM CompositePages ORDER BY ID').fetchall()
    yield run
    server.kill()


def test_footer_update(run):
    output, rows = run(PAGE, 'Footer.html', 'f')
    assert output.startswith('Success...............Updated')
    assert rows == [ROWS[0], (42, 'c42', PAGE), ROWS[2]]


def test_body_update(run):
    body = PAGE + '<p>text</p>\n' * 400
    output, rows = run(body, 'Body.html', 'b')
    assert output.startswith('Success...............Updated')
    assert rows == [ROWS[0], (42, body, 'f42'), ROWS[2]]


def test_errors_change_no_row(run):
    for args in [('<p>no id</p>\n', 'Footer.html', 'f'), (PAGE, 'Footer.html', 'x'), (PAGE, 'Footer.html')]:
        output, rows = run(*args)
        assert output.strip() and 'Success' not in output
        assert rows == ROWS
    assert output.startswith(" Can't find the target file\n") and output.count('\n') == 2
